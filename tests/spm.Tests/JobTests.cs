/*
 * Runs the built spm program as a separate process for each command and checks its console text
 * and the files it leaves in a new temporary folder. Most tests first write the three-level table
 * model with SpmTestHelper and run trn to produce spd/table.spd, because info, list, print, par,
 * exp and wview all read that database. Computed values come from par, so par has to run before
 * exp and wview. Several tests also run a command in an empty folder to check the message printed
 * when no database is found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace obdera.spm.Tests
{
    /// <summary>
    /// Команды spm через собранную программу
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void UsageAndInit()
        {
            string dir = SpmTestHelper.NewFolder();
            // With no arguments the program prints its usage text.
            Assert.Contains("Использование: spm", SpmTestHelper.Run(dir));

            // init writes spmProject.json with the base folder "spd". The second call must leave
            // the file text unchanged, so repeating init does not rewrite an existing config.
            SpmTestHelper.Run(dir, "init");
            string config = File.ReadAllText(Path.Combine(dir, "spmProject.json"));
            Assert.Contains("\"SPBaseDirectory\": \"spd\"", config);
            SpmTestHelper.Run(dir, "init");
            Assert.Equal(config, File.ReadAllText(Path.Combine(dir, "spmProject.json")));
        }

        [Fact]
        public void TrnWritesDatabaseShownByInfoListPrint()
        {
            string dir = SpmTestHelper.WriteTableModel();
            // WriteTableModel's config sets only the extra model folder, so the database lands in
            // the default "spd" folder that init showed.
            Assert.Contains("Файл записан!", SpmTestHelper.Run(dir, "trn", "table.spm"));
            Assert.True(File.Exists(Path.Combine(dir, "spd", "table.spd")));

            Assert.Contains("Имя базы: table", SpmTestHelper.Run(dir, "info"));
            string list = SpmTestHelper.Run(dir, "list", "razdel");
            // list prints each section with its entry count: OPAR has one entry per object, and
            // there are three objects (table, leg, foot).
            Assert.Contains("OPAR\t3", list);
            Assert.Contains("Всего разделов: 8", list);
            // Objects are numbered from 1 in translation order. leg has no name line, so its file
            // name is used.
            string names = SpmTestHelper.Run(dir, "print", "NAME");
            Assert.Contains("NAME\t1\tСтол", names);
            Assert.Contains("NAME\t2\tleg", names);
            Assert.Contains("NAME\t3\tОпора", names);
            // The index range 2..3 prints only entries 2 and 3. Entry 2 (leg) has element [0] = 3,
            // the number of its child foot.
            string spec = SpmTestHelper.Run(dir, "print", "SPEC", "2", "3");
            Assert.Contains("SPEC\t2\t[0]:\t3", spec);
            Assert.DoesNotContain("SPEC\t1", spec);
            // The text after // on the L line is stored in KMPR for parameter 1.
            Assert.Contains("KMPR\t1\tДлина", SpmTestHelper.Run(dir, "print", "KMPR"));
            // Parameters are numbered depth-first: table's L, DX, DY, DZ, Z are 1 to 5, and leg's
            // X, DX, DY, DZ are 6 to 9. The link texts from the use lines go to 6 (X = L - 50), 9
            // (DZ = Z) and foot's W at 10.
            string links = SpmTestHelper.Run(dir, "print", "svZPAR");
            Assert.Contains("svZPAR\t6\tL - 50", links);
            Assert.Contains("svZPAR\t9\tZ", links);
            Assert.Contains("svZPAR\t10\tDX / 2", links);
            Assert.Contains("Не правильный путь до файла с базой", SpmTestHelper.Run(SpmTestHelper.NewFolder(), "print", "NAME"));
            Assert.Contains("Не правильный путь до файла с базой", SpmTestHelper.Run(SpmTestHelper.NewFolder(), "list", "razdel"));
        }

        [Fact]
        public void TrnMissingFile()
        {
            string dir = SpmTestHelper.NewFolder();
            Assert.Contains("missing.spm не найден!", SpmTestHelper.Run(dir, "trn", "missing.spm"));
        }

        [Fact]
        public void TrnReadsCodePage1251()
        {
            string dir = SpmTestHelper.NewFolder();
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            File.WriteAllText(Path.Combine(dir, "box.spm"), "name Ящик\nДлина = 5\n", Encoding.GetEncoding(1251));
            File.WriteAllText(Path.Combine(dir, "spmProject.json"), "{ \"Encoding\": 1251 }");

            SpmTestHelper.Run(dir, "trn", "box.spm");
            Assert.Contains("NAME\t1\tЯщик", SpmTestHelper.Run(dir, "print", "NAME"));
            Assert.Contains("IDEN\t1\tДлина", SpmTestHelper.Run(dir, "print", "IDEN"));
        }

        [Fact]
        public void ParComputesValuesThroughLinks()
        {
            string dir = SpmTestHelper.WriteTableModel();
            SpmTestHelper.Run(dir, "trn", "table.spm");
            // W = leg's DX / 2 = 50 / 2 = 25.
            Assert.Contains("Опора.W = 25", SpmTestHelper.Run(dir, "par", "debug"));

            string values = SpmTestHelper.Run(dir, "print", "ZPAR");
            // Worked values: DX of table = L = 1200, leg X = 1200 - 50 = 1150, leg DZ = Z = 700,
            // and foot DX = W = 25 at number 11.
            Assert.Contains("ZPAR\t2\t1200", values);
            Assert.Contains("ZPAR\t6\t1150", values);
            Assert.Contains("ZPAR\t9\t700", values);
            Assert.Contains("ZPAR\t11\t25", values);
            Assert.Contains("Не правильный путь до файла с базой", SpmTestHelper.Run(SpmTestHelper.NewFolder(), "par"));
        }

        [Fact]
        public void ExpSpbWritesSegments()
        {
            string dir = SpmTestHelper.WriteTableModel();
            SpmTestHelper.Run(dir, "trn", "table.spm");
            SpmTestHelper.Run(dir, "par");
            Assert.Contains("Сохранили СПБ", SpmTestHelper.Run(dir, "exp", "spb"));
            Assert.Contains("Не правильный путь до файла с базой", SpmTestHelper.Run(SpmTestHelper.NewFolder(), "exp", "spb"));

            Dictionary<string, List<int>> segments = new Dictionary<string, List<int>>();
            List<string> order = new List<string>();
            using (BinaryReader br = new BinaryReader(File.OpenRead(Path.Combine(dir, "spd", "table.spb"))))
            {
                // Reads the .spb layout record by record until the stream ends. Each record is a
                // length-prefixed name, one kind byte, an Int32 count, and then count items:
                // UInt16 characters for kind 'C', Int32 values otherwise.
                while (br.BaseStream.Position < br.BaseStream.Length)
                {
                    string name = br.ReadString();
                    char kind = (char)br.ReadByte();
                    int count = br.ReadInt32();
                    List<int> items = new List<int>();
                    for (int i = 0; i < count; i++)
                    {
                        items.Add(kind == 'C' ? br.ReadUInt16() : br.ReadInt32());
                    }
                    order.Add(name + " " + kind);
                    segments[name] = items;
                }
            }
            // The segment names and kinds must appear in exactly the order listed in spm.bz beside
            // the test binaries.
            Assert.Equal(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "spm.bz")), order);

            // Длина и начало (с 1) имени третьего объекта
            List<int> pair = segments["STNAM"].GetRange(4, 2);
            // NAME holds all object names as one run of characters, and STNAM gives a (length,
            // 1-based start) pair per object. GetRange(4, 2) is the third pair, and subtracting 1
            // makes the start 0-based for Substring.
            string pool = new string(segments["NAME"].ConvertAll(c => (char)c).ToArray());
            Assert.Equal("Опора", pool.Substring(pair[1] - 1, pair[0]));
            // Items 10 and 11 form the sixth pair, the value of parameter 6 (leg X = 1150) inside
            // the ZPAR character pool.
            pair = segments["STZPAR"].GetRange(10, 2);
            pool = new string(segments["ZPAR"].ConvertAll(c => (char)c).ToArray());
            Assert.Equal("1150", pool.Substring(pair[1] - 1, pair[0]));
        }

        [Fact]
        public async System.Threading.Tasks.Task WviewServesPageJsonAndStl()
        {
            string dir = SpmTestHelper.WriteTableModel();
            SpmTestHelper.Run(dir, "trn", "table.spm");
            SpmTestHelper.Run(dir, "par");

            // Binding to port 0 makes the OS choose a free port. The listener is stopped again so
            // wview can bind that port itself.
            System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();

            using (Process p = SpmTestHelper.Start(dir, "wview", url))
            using (HttpClient http = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) })
            {
                string line;
                // Reading output up to the announcement line also waits until the server is ready.
                // If output ends first, line is null and the next assert fails.
                while ((line = p.StandardOutput.ReadLine()) != null && !line.StartsWith("Сервер доступен")) { }
                Assert.Equal("Сервер доступен по адресу: " + url + "view.html", line);

                // Only known pages are served: the root and unknown names return 404.
                Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(url)).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(url + "nothing.html")).StatusCode);
                Assert.Contains("<canvas", await http.GetStringAsync(url + "view.html"));
                Assert.Contains("{\"name\":\"SPEC\",\"type\":\"int[]\",\"count\":3}", await http.GetStringAsync(url + "json/razdels"));
                Assert.Contains("\"stl\":\"" + url + "stl/table.stl\"", await http.GetStringAsync(url + "api/info"));
                string stl = await http.GetStringAsync(url + "stl/table.stl");
                // Three boxes (table, leg, foot) of 12 triangles each give 36 facets.
                Assert.Equal(36, stl.Split("endfacet").Length - 1);
                // HttpClient percent-encodes the Cyrillic file name, so this checks that the
                // server decodes the request path before looking up the file.
                File.Copy(Path.Combine(dir, "table.stl"), Path.Combine(dir, "стол.stl"));
                Assert.Equal(stl, await http.GetStringAsync(url + "stl/стол.stl"));
                Assert.Equal("Выход", await http.GetStringAsync(url + "svcexit"));

                // After svcexit, a newline on standard input ends the program, and the test waits
                // up to 10 seconds for it to exit.
                p.StandardInput.WriteLine();
                Assert.True(p.WaitForExit(10000));
            }
        }
    }
}
