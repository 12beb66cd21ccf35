/*
 * Calls the translator, the calculator, the .spd reader and writer, the 3D builder and the JSON
 * filter directly inside the test process. Translate swaps Console.Out for a StringWriter, so
 * anything these calls print ends up in output. The old writer is put back in finally even when
 * translation throws. Razdel turns one string or int-array section into a single JSON string, so a
 * whole section is compared in one assert.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

using obdera.spm.back;
using obdera.spm.csg;
using obdera.spm.db;
using obdera.spm.par;
using obdera.spm.trn;

namespace obdera.spm.Tests
{
    /// <summary>
    /// Правила, на которых стоят команды: файл .spd, транслятор, расчет, 3D, JSON
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Holds the text printed during the last Translate call. It stays empty when the
        /// translator and calculator report nothing.
        /// </summary>
        private string output = string.Empty;

        /// <summary>
        /// Трансляция модели root из каталога dir (дополнительный каталог dir/lib), вывод - в output
        /// </summary>
        private spmDB Translate(string dir, string root, bool calculate)
        {
            StringWriter sw = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(sw);
            try
            {
                // Models are written as UTF-8 by WriteModels, so UTF-8 is passed here. dir/lib is
                // the only extra search folder.
                spmDB db = spmTranslator.TranslateFromFilePath(Path.Combine(dir, root + ".spm"),
                    new List<DirectoryInfo>() { new DirectoryInfo(Path.Combine(dir, "lib")) }, Encoding.UTF8);
                // Calculation runs only when asked, so translator-only tests see ZPAR before any
                // expression is evaluated.
                if (calculate)
                {
                    new spmParametrical(false).Perform(db, 1);
                }
                return db;
            }
            finally
            {
                Console.SetOut(old);
                output = sw.ToString();
            }
        }

        private static string Razdel(spmDB db, string razdel)
        {
            // The section is looked up in StringValues first and in IntArrayValues otherwise, so a
            // name found in neither throws. Relaxed escaping keeps Cyrillic unescaped, so the
            // expected strings can be written literally.
            return JsonSerializer.Serialize(db.StringValues.ContainsKey(razdel) ? (object)db.StringValues[razdel] : db.IntArrayValues[razdel],
                new JsonSerializerOptions() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        [Fact]
        public void SpdRoundTripKeepsAllTypesNameAndDates()
        {
            spmDB db = new spmDB() { DataBaseName = "Тест", DataBaseDateOfCreate = new DateTime(2020, 1, 2, 3, 4, 5) };
            db.IntValues["I"] = new List<int>() { 1, -2 };
            db.StringValues["S"] = new List<string>() { "a", "Б" };
            db.FloatValues["F"] = new List<float>() { 1.5f };
            db.DoubleValues["D"] = new List<double>() { 2.25 };
            db.BoolValues["B"] = new List<bool>() { true, false };
            db.IntArrayValues["IA"] = new List<List<int>>() { new List<int>() { 1, 2 }, new List<int>() };
            db.StringArrayValues["SA"] = new List<List<string>>() { new List<string>() { "x" } };
            db.FloatArrayValues["FA"] = new List<List<float>>() { new List<float>() { 0.5f } };
            db.DoubleArrayValues["DA"] = new List<List<double>>() { new List<double>() { 3.5 } };
            db.BoolArrayValues["BA"] = new List<List<bool>>() { new List<bool>() { true } };
            string path = Path.Combine(SpmTestHelper.NewFolder(), "t.spd");

            // The returned size must match the real file length.
            long size = spmDBManager.WriteToBinaryFile(path, db);
            Assert.Equal(new FileInfo(path).Length, size);
            spmDB read = spmDBManager.ReadFromBinaryFile(path);

            // Comparing the JSON forms checks every serialized member at once, including the name
            // and the creation date.
            Assert.Equal(JsonSerializer.Serialize(db), JsonSerializer.Serialize(read));
            // GetRazdelMaxIndex is the entry count (2 for IA) and 0 for an unknown section. An
            // index past the end gives an empty string or list instead of throwing; convertToSegm
            // relies on this when it walks indexes 1 to that count.
            Assert.Equal(2, spmDBManager.GetRazdelMaxIndex(read, "IA"));
            Assert.Equal(0, spmDBManager.GetRazdelMaxIndex(read, "NONE"));
            Assert.Equal(string.Empty, spmDBManager.GetStringValue(read, "S", 3));
            Assert.Empty(spmDBManager.GetIntArrayValue(read, "IA", 3));
        }

        [Fact]
        public void TranslatorNumbersDepthFirstAndFindsModelsInOrder()
        {
            string dir = SpmTestHelper.NewFolder();
            // a uses b with the link P = A1 + 1 and then uses d. b uses c, which exists only in
            // lib, and d exists both beside a and in lib.
            SpmTestHelper.WriteModels(dir,
                "a", "A1 = 1 // Первый\nuse b P = A1 + 1\nA2 = A1 * 2\nuse d\n",
                "b", "P = 0\nuse c\n",
                "d", "D1 = 3\n",
                "lib/c", "C1 = 5\n",
                "lib/d", "X = 9\n");
            spmDB db = Translate(dir, "a", false);

            Assert.Equal(string.Empty, output);
            Assert.Equal("a", db.DataBaseName);
            // Depth-first: c is numbered inside b, before d. D1 proves that the model's own folder
            // is searched before lib.
            Assert.Equal("[\"a\",\"b\",\"c\",\"d\"]", Razdel(db, "NAME"));
            Assert.Equal("[[2,4],[3],[],[]]", Razdel(db, "SPEC"));
            // a owns parameters 1 and 4, because P (2) and C1 (3) were numbered while inside b. A2
            // is an expression, so its ZPAR stays empty until calculation.
            Assert.Equal("[[1,4],[2],[3],[5]]", Razdel(db, "OPAR"));
            Assert.Equal("[\"A1\",\"P\",\"C1\",\"A2\",\"D1\"]", Razdel(db, "IDEN"));
            Assert.Equal("[\"1\",\"0\",\"5\",\"\",\"3\"]", Razdel(db, "ZPAR"));
            Assert.Equal("[\"\",\"A1 + 1\",\"\",\"\",\"\"]", Razdel(db, "svZPAR"));
            Assert.Equal("Первый", spmDBManager.GetStringValue(db, "KMPR", 1));
        }

        [Fact]
        public void TranslatorReportsErrorsAndGoesOn()
        {
            string dir = SpmTestHelper.NewFolder();
            SpmTestHelper.WriteModels(dir,
                "e", "name Ошибки\nA = 1\nэто не оператор\nA = 2\nuse nothing\nuse sub Q = 1\nuse sub S = A\nuse loop\nB = 3\n",
                "sub", "S = 0\n",
                "loop", "use e\n");
            spmDB db = Translate(dir, "e", false);

            Assert.Contains("e.spm(3): Неизвестный оператор: это не оператор", output);
            Assert.Contains("e.spm(4): Параметр A уже определен", output);
            Assert.Contains("e.spm(5): Файл модели nothing.spm не найден", output);
            Assert.Contains("e.spm(6): В модели sub нет параметра Q", output);
            Assert.Contains("loop.spm(1): Модель e использует саму себя", output);
            Assert.Equal("[\"Ошибки\",\"sub\",\"loop\"]", Razdel(db, "NAME"));
            Assert.Equal("[[2,3],[],[]]", Razdel(db, "SPEC"));
            Assert.Equal("[\"A\",\"S\",\"B\"]", Razdel(db, "IDEN"));
            Assert.Equal("[\"\",\"A\",\"\"]", Razdel(db, "svZPAR"));
        }

        [Fact]
        public void ParametricalPrecedenceWhateverCulture()
        {
            CultureInfo old = CultureInfo.CurrentCulture;
            // ru-RU uses a comma as the decimal separator, so reading "1.5e1" and writing "3.25"
            // prove that number text does not follow the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                string dir = SpmTestHelper.NewFolder();
                SpmTestHelper.WriteModels(dir, "p", "A = 2 + 3 * 4\nB = 2 ^ 3 ^ 2\nC = -2 ^ 2\nD = (1 + 2) * -3\nE = 1.5e1 / 4 - .5\nF = A - B / 8\n");
                spmDB db = Translate(dir, "p", true);

                Assert.Equal(string.Empty, output);
                // Worked values: A = 2 + 12 = 14; B = 2 ^ (3 ^ 2) = 512, so ^ groups from the
                // right; C = -(2 ^ 2) = -4, so unary minus binds looser than ^; D = 3 * -3 = -9; E
                // = 15 / 4 - 0.5 = 3.25; F = 14 - 512 / 8 = -50.
                Assert.Equal("[\"14\",\"512\",\"-4\",\"-9\",\"3.25\",\"-50\"]", Razdel(db, "ZPAR"));
            }
            finally
            {
                CultureInfo.CurrentCulture = old;
            }
        }

        [Fact]
        public void ParametricalErrorsLeaveZparEmpty()
        {
            string dir = SpmTestHelper.NewFolder();
            // C uses D before D is computed, so values follow parameter order. F = D * 2 = 8 still
            // works after the earlier failures.
            SpmTestHelper.WriteModels(dir, "err", "A = 1 +\nB = foo * 2\nC = D + 1\nD = 2 + 2\nE = (D\nF = D * 2\n");
            spmDB db = Translate(dir, "err", true);

            Assert.Contains("Ошибка: err.A: ", output);
            Assert.Contains("Ошибка: err.B: неизвестный идентификатор foo", output);
            Assert.Contains("Ошибка: err.C: у параметра D нет значения", output);
            Assert.Contains("Ошибка: err.E: нет закрывающей скобки", output);
            // Each parameter that failed keeps an empty ZPAR; the others are computed normally.
            Assert.Equal("[\"\",\"\",\"\",\"4\",\"\",\"8\"]", Razdel(db, "ZPAR"));
        }

        [Fact]
        public void Builder3DPlacesBoxesThroughParents()
        {
            string dir = SpmTestHelper.NewFolder();
            // Only t has box sizes, so one box of 12 triangles is expected. Its position adds up
            // the offsets along the parent chain: X 100 + 1, Y 10 from s, Z 5 from s.
            SpmTestHelper.WriteModels(dir,
                "r", "X = 100\nuse s\n",
                "s", "Y = 10\nZ = 5\nuse t\n",
                "t", "X = 1\nDX = 2\nDY = 3\nDZ = 4\n");
            spmDB db = Translate(dir, "r", true);

            string oldDir = Directory.GetCurrentDirectory();
            // Build writes <root>.stl into the current directory, so the test switches to dir and
            // restores the old directory in finally.
            Directory.SetCurrentDirectory(dir);
            try
            {
                new Builder3D(db).Build();
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDir);
            }

            string stl = File.ReadAllText(Path.Combine(dir, "r.stl"));
            Assert.Equal(12, Regex.Matches(stl, "endfacet").Count);
            List<string> corners = new List<string>();
            foreach (Match m in Regex.Matches(stl, @"vertex (.+)"))
            {
                // Each corner appears in several triangles, so duplicates are dropped before
                // counting.
                if (!corners.Contains(m.Groups[1].Value)) corners.Add(m.Groups[1].Value);
            }
            Assert.Equal(8, corners.Count);
            // The minimum corner is (101, 10, 5), and the maximum adds the sizes 2, 3, 4 to get
            // (103, 13, 9).
            Assert.Contains("101 10 5", corners);
            Assert.Contains("103 13 9", corners);
        }

        [Fact]
        public void JsonFilterManagerAnswersRazdelOrError()
        {
            spmDB db = new spmDB();
            db.IntArrayValues["SPEC"] = new List<List<int>>() { new List<int>() { 2 }, new List<int>() };
            // Called only for its effect before ParseFromUrl; the return value is not used.
            // Answers are read from the static JsonData.
            WebDataManager.GetWebDataManager(db);

            JsonFilterManager.ParseFromUrl("SPEC");
            Assert.Equal("{\"name\":\"SPEC\",\"values\":[[2],[]]}", JsonFilterManager.JsonData);
            // An unknown section gives a JSON object with an error field instead of an exception.
            JsonFilterManager.ParseFromUrl("NOPE");
            Assert.StartsWith("{\"error\":", JsonFilterManager.JsonData);
        }
    }
}
