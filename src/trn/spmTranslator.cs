/*
 * Translates a model text file, and every model file it uses, into one database. Each object and
 * parameter gets a one-based number shared across the whole tree. Each line is a parameter, a
 * name, or a use line that recursively translates another file as a subobject; a line error is
 * printed with file and line number and translation goes on. Objects keep NAME, SPEC and OPAR, and
 * parameters keep IDEN, FOR, ZPAR, KMPR and svZPAR at one shared index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using obdera.spm.db;

namespace obdera.spm.trn
{
    /// <summary>
    /// Транслятор текстов моделей (*.spm) в базу данных
    /// </summary>
    public class spmTranslator
    {
        public const string IdentPattern = @"[\p{L}_][\p{L}\p{Nd}_]*";

        /// <summary>
        /// Lines are tried against this first, so "name = 5" or "use = 3" define parameters rather
        /// than being name or use statements.
        /// </summary>
        private static Regex _parameterRegex = new Regex(@"^(" + IdentPattern + @")\s*=\s*(.+)$");
        private static Regex _nameRegex = new Regex(@"^name\s+(.+)$");
        private static Regex _useRegex = new Regex(@"^use\s+(" + IdentPattern + @")(\s+(.+))?$");

        private spmDB db = new spmDB();
        private List<DirectoryInfo> additionalDirs = null;
        private Encoding encoding = null;
        /// <summary>
        /// Holds full paths of the files being translated along the current use chain. A file is
        /// removed once it is done, so one model may be used by several siblings; only using a file
        /// still in this list counts as self-use.
        /// </summary>
        private List<string> openedPaths = new List<string>();

        public static spmDB TranslateFromFilePath(string path, List<DirectoryInfo> additionalModelDirectories, Encoding encoding)
        {
            spmTranslator trn = new spmTranslator();
            trn.additionalDirs = additionalModelDirectories;
            trn.encoding = encoding;
            trn.db.DataBaseName = Path.GetFileNameWithoutExtension(path);
            trn.TranslateObject(Path.GetFullPath(path));
            return trn.db;
        }

        /// <summary>
        /// Номер параметра объекта по идентификатору (0, если его нет)
        /// </summary>
        public static int FindParameter(spmDB db, int obj, string iden)
        {
            foreach (int par in spmDBManager.GetIntArrayValue(db, "OPAR", obj))
            {
                if (spmDBManager.GetStringValue(db, "IDEN", par) == iden)
                {
                    return par;
                }
            }
            return 0;
        }

        private int TranslateObject(string path)
        {
            // The next object number is the count of NAME plus one, so the first file translated
            // becomes object 1.
            int obj = spmDBManager.GetRazdelMaxIndex(db, "NAME") + 1;
            spmDBManager.SetStringValue(db, "NAME", obj, Path.GetFileNameWithoutExtension(path));
            // The lists are stored before any line is read, so the later GetIntArrayValue calls
            // that append to SPEC and OPAR receive these stored lists.
            spmDBManager.SetIntArrayValue(db, "SPEC", obj, new List<int>());
            spmDBManager.SetIntArrayValue(db, "OPAR", obj, new List<int>());

            openedPaths.Add(path);
            string[] lines = File.ReadAllLines(path, encoding);
            for (int i = 0; i < lines.Length; i++)
            {
                string error = TranslateLine(obj, path, lines[i]);
                if (error != null)
                {
                    Console.WriteLine($"{Path.GetFileName(path)}({i + 1}): {error}");
                }
            }
            openedPaths.Remove(path);
            return obj;
        }

        /// <summary>
        /// Трансляция одной строки, возвращает текст ошибки или null
        /// </summary>
        private string TranslateLine(int obj, string path, string line)
        {
            // Everything after the first // is a comment: for "DX = 10 // width" the code is "DX =
            // 10" and the comment "width" becomes the parameter's KMPR.
            int commentPos = line.IndexOf("//");
            string comment = commentPos < 0 ? string.Empty : line.Substring(commentPos + 2).Trim();
            string code = (commentPos < 0 ? line : line.Substring(0, commentPos)).Trim();
            if (code == string.Empty)
            {
                return null;
            }

            Match m = _parameterRegex.Match(code);
            if (m.Success)
            {
                return AddParameter(obj, m.Groups[1].Value, m.Groups[2].Value.Trim(), comment);
            }
            m = _nameRegex.Match(code);
            if (m.Success)
            {
                spmDBManager.SetStringValue(db, "NAME", obj, m.Groups[1].Value.Trim());
                return null;
            }
            m = _useRegex.Match(code);
            if (m.Success)
            {
                return UseObject(obj, path, m.Groups[1].Value, m.Groups[3].Value);
            }
            return "Неизвестный оператор: " + code;
        }

        private string AddParameter(int obj, string iden, string formula, string comment)
        {
            // Identifiers are unique only within one object; different objects may each have their
            // own DX.
            if (FindParameter(db, obj, iden) > 0)
            {
                return "Параметр " + iden + " уже определен";
            }
            double number;
            bool isNumber = double.TryParse(formula, NumberStyles.Float, CultureInfo.InvariantCulture, out number);

            int par = spmDBManager.GetRazdelMaxIndex(db, "IDEN") + 1;
            spmDBManager.SetStringValue(db, "IDEN", par, iden);
            spmDBManager.SetStringValue(db, "FOR", par, formula);
            // A plain number is its own value at once, so "10" stores ZPAR "10"; a formula such as
            // "A*2" leaves ZPAR empty until the calculator runs.
            spmDBManager.SetStringValue(db, "ZPAR", par, isNumber ? formula : string.Empty);
            spmDBManager.SetStringValue(db, "KMPR", par, comment);
            spmDBManager.SetStringValue(db, "svZPAR", par, string.Empty);
            spmDBManager.GetIntArrayValue(db, "OPAR", obj).Add(par);
            return null;
        }

        private string UseObject(int obj, string path, string code, string linksText)
        {
            List<Match> links = new List<Match>();
            // Links are parsed before anything is translated, so a malformed link rejects the
            // statement with the database unchanged. Because the text is split on commas, a link
            // expression cannot contain a comma.
            if (linksText.Trim() != string.Empty)
            {
                foreach (string linkText in linksText.Split(','))
                {
                    Match link = _parameterRegex.Match(linkText.Trim());
                    if (!link.Success)
                    {
                        return "Неверная связь: " + linkText.Trim();
                    }
                    links.Add(link);
                }
            }

            string subPath = FindModelFile(Path.GetDirectoryName(path), code);
            if (subPath == null)
            {
                return "Файл модели " + code + ".spm не найден";
            }
            if (openedPaths.Contains(subPath))
            {
                return "Модель " + code + " использует саму себя";
            }

            // Counts are taken before the subobject is translated. Everything that translation
            // adds, including the objects and parameters of its own nested uses, lies above them,
            // which lets a failed link roll it all back.
            int objCount = spmDBManager.GetRazdelMaxIndex(db, "NAME");
            int parCount = spmDBManager.GetRazdelMaxIndex(db, "IDEN");
            int sub = TranslateObject(subPath);
            foreach (Match link in links)
            {
                int par = FindParameter(db, sub, link.Groups[1].Value);
                if (par == 0)
                {
                    // Оператор пропускается: убираем транслированный подобъект
                    foreach (string razdel in new string[] { "IDEN", "FOR", "ZPAR", "KMPR", "svZPAR" })
                    {
                        Truncate(db.StringValues, razdel, parCount);
                    }
                    Truncate(db.StringValues, "NAME", objCount);
                    Truncate(db.IntArrayValues, "SPEC", objCount);
                    Truncate(db.IntArrayValues, "OPAR", objCount);
                    return "В модели " + code + " нет параметра " + link.Groups[1].Value;
                }
                // The link is stored on the subobject's parameter and later evaluated by the
                // calculator in the using object's context: "use Box DX = W*2" gives Box's DX the
                // link W*2.
                spmDBManager.SetStringValue(db, "svZPAR", par, link.Groups[2].Value.Trim());
            }
            // The subobject joins SPEC only after every link succeeds, so a rolled-back object is
            // never referenced.
            spmDBManager.GetIntArrayValue(db, "SPEC", obj).Add(sub);
            return null;
        }

        private static void Truncate<T>(Dictionary<string, List<T>> razdels, string razdel, int count)
        {
            List<T> values;
            if (razdels.TryGetValue(razdel, out values) && values.Count > count)
            {
                values.RemoveRange(count, values.Count - count);
            }
        }

        /// <summary>
        /// Поиск файла модели: в каталоге использующего файла, затем в дополнительных каталогах
        /// </summary>
        private string FindModelFile(string dir, string code)
        {
            // The directory of the using file is searched first, then the additional directories
            // in their given order, and the first existing file wins. additionalDirs is enumerated
            // here, so any use statement needs a non-null list.
            List<string> dirs = new List<string>() { dir };
            foreach (DirectoryInfo dinfo in additionalDirs)
            {
                dirs.Add(dinfo.FullName);
            }
            foreach (string d in dirs)
            {
                string subPath = Path.Combine(d, code + ".spm");
                if (File.Exists(subPath))
                {
                    return Path.GetFullPath(subPath);
                }
            }
            return null;
        }
    }
}
