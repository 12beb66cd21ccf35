/*
 * Command-line front end for a model database: the first argument picks a command, compared
 * case-insensitively, and each command has its own independent if-block. Most commands read the
 * project settings from the working directory and find the .spd database through GetSPDFilePath,
 * which builds its path from those settings. "trn" translates a .spm model into an .spd file, and
 * "par" recalculates a database and saves it in place. "print", "list" and "info" display data,
 * "wview" serves the database over HTTP until ENTER is pressed, and "exp spb" fills offset tables
 * and writes an .spb file beside the .spd. An unknown command does nothing and prints no usage
 * text.
 */
using System;

using obdera.spm.db;
using obdera.spm.trn;
using obdera.spm.par;
using obdera.spm.back;

using obdera.tools;

namespace obdera.spm
{
    /// <summary>
    /// Holds only static state: the working directory captured at startup and one logger shared by
    /// SayInfo and SayError.
    /// </summary>
    class Program
    {

        /// <summary>
        /// Assigned at the very start of Main. Every settings lookup, including the one inside
        /// GetSPDFilePath, passes this value, so nothing may read settings before it is set.
        /// </summary>
        private static string workingDir = string.Empty;
        private static LogMessagesManager _log = new LogMessagesManager(typeof(Program));

        static void Main(string[] args)
        {
            // Must run before the "trn" branch calls Encoding.GetEncoding(config.Encoding).
            // Without this provider, .NET Core resolves only a few built-in encodings and throws
            // for legacy Windows code page numbers.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // Captured once, so the settings file and every relative model path are resolved
            // against the directory the tool was launched from.
            workingDir = System.IO.Directory.GetCurrentDirectory();

            // Analyze parameters
            if (args.Length == 0)
            {
                // With no arguments, only the usage text is printed. Commands that are not
                // recognised fall through every block below and produce no output.
                Console.Write(Program.GetUsageString());
                return;
            }

            // Do init
            if (args[0].ToLower() == "init")
            {
                // Reads the settings and at once writes the same object back under the same key
                // and directory. This persists them where every other command looks for them.
                spmProjectConfig config = (spmProjectConfig)SettingsManager.GetSettings("spmProject", false, workingDir, typeof(spmProjectConfig));
                SettingsManager.SetSettings("spmProject", false, workingDir, config, typeof(spmProjectConfig));
            }

            // Start WebView
            if (args[0].ToLower() == "wview")
            {
                // Returns an empty string both when no root model code is configured and when the
                // .spd file is missing; in either case it has already printed its own console
                // message.
                string spdPath = Program.GetSPDFilePath();
                Program.SayInfo("Загрузка файла: " + spdPath);
                if (spdPath != string.Empty)
                {
                    System.IO.FileInfo finfo = new System.IO.FileInfo(spdPath);
                    if (finfo.Exists)
                    {
                        // The whole database is loaded into memory before the server is built; the
                        // server works only on this in-memory copy.
                        spmDB dbMain = spmDBManager.ReadFromBinaryFile(spdPath);
                        Program.SayInfo("Загрузка файла завершена");

                        // This prefix is used unless an option starting with "http" overrides it.
                        // It is also the base of the URL printed for the user.
                        string prefix = "http://localhost:48900/";
                        bool withCSG = true;
                        bool isStereo = false;
                        if (args.Length > 1)
                        {
                            for (int i = 1; i < args.Length; i++)
                            {
                                if (args[i].ToLower() == "nocsg")
                                {
                                    withCSG = false;
                                }
                                if (args[i].ToLower() == "stereo")
                                {
                                    isStereo = true;
                                }
                                if (args[i].ToLower().StartsWith("http"))
                                {
                                    prefix = args[i].Trim();
                                    // HttpListener requires every prefix to end with "/", and the
                                    // printed view URL is formed by appending "view.html" directly
                                    // to the prefix.
                                    if (!prefix.EndsWith("/"))
                                    {
                                        prefix += "/";
                                    }
                                }
                            }
                        }

                        // The directory of the .spd file is handed to the server. With withCSG
                        // set, the constructor builds 3D data synchronously, so this line can take
                        // a while before the server starts.
                        Server srv = new Server(prefix, dbMain, withCSG, isStereo, finfo.DirectoryName);

                        // Start returns at once because requests are handled on a background task.
                        // The server lives only while ReadLine below blocks; pressing ENTER ends
                        // Main and the process.
                        srv.Start();

                        Console.WriteLine("Сервер доступен по адресу: " + prefix + "view.html");
                        Console.WriteLine("Нажмите ENTER по окончанию.");
                        Console.ReadLine();
                    }
                    else
                    {
                        Program.SayError("Файл не существует");
                    }
                }
                else
                {
                    Program.SayError("Не правильный путь до файла с базой");
                }
            }

            // Print information about Database file
            if (args[0].ToLower() == "info")
            {
                // "info" prints the configuration first, so it still shows settings when the
                // database file cannot be found.
                spmProjectConfig config = (spmProjectConfig)SettingsManager.GetSettings("spmProject", false, workingDir, typeof(spmProjectConfig));
                Program.SayInfo("Код корневого объекта: " + config.RootModelCode);
                Program.SayInfo("Каталог для СПБ: " + config.SPBaseDirectory);
                for (int i = 0; i < config.AdditionalModelDirectories.Count; i++)
                {
                    // The format {i + 1:00} numbers the directories from one with two digits, e.g.
                    // "[01]", "[02]".
                    Program.SayInfo($"Путь для дополнительных моделей [{i + 1:00}]: " + config.AdditionalModelDirectories[i]);
                }

                string spdPath = Program.GetSPDFilePath();
                Program.SayInfo("Загрузка файла: " + spdPath);
                if (spdPath != string.Empty)
                {
                    System.IO.FileInfo finfo = new System.IO.FileInfo(spdPath);
                    if (finfo.Exists)
                    {
                        spmDB dbMain = spmDBManager.ReadFromBinaryFile(spdPath);
                        Program.SayInfo("Загрузка файла завершена");

                        Program.SayInfo("Имя базы: " + dbMain.DataBaseName);
                        Program.SayInfo("Дата создания: " + dbMain.DataBaseDateOfCreate.ToString());
                        Program.SayInfo("Дата изменения: " + dbMain.DataBaseDateOfModify.ToString());
                    }
                    else
                    {
                        Program.SayError("Файл не существует");
                    }
                }
                else
                {
                    Program.SayError("Не правильный путь до файла с базой");
                }
            }

            // Call translator
            if (args[0].ToLower() == "trn")
            {
                // "trn" takes the model file from the argument if one is given, otherwise from the
                // configured root model code.
                spmProjectConfig config = (spmProjectConfig)SettingsManager.GetSettings("spmProject", false, workingDir, typeof(spmProjectConfig));
                System.IO.FileInfo finfo = null;
                // An explicit file also seeds the configuration when no root code is stored yet.
                // Example: "spm trn Box.spm" saves RootModelCode "Box", so later runs of "trn"
                // without an argument and the database commands use "Box".
                if (args.Length > 1)
                {
                    finfo = new System.IO.FileInfo(args[1]);
                    if (config.RootModelCode == string.Empty)
                    {
                        config.RootModelCode = System.IO.Path.GetFileNameWithoutExtension(finfo.FullName);
                        SettingsManager.SetSettings("spmProject", false, workingDir, config, typeof(spmProjectConfig));
                    }
                }
                else
                {
                    // With no argument and no root code, finfo stays null and the command does
                    // nothing further.
                    if (config.RootModelCode != string.Empty)
                    {
                        finfo = new System.IO.FileInfo(config.RootModelCode + ".spm");
                    }
                }
                // A missing file is reported, and finfo is cleared so that the translation below
                // is skipped.
                if (finfo != null && !finfo.Exists)
                {
                    Program.SayError("Файл " + finfo.FullName + " не найден!");
                    finfo = null;
                }
                if (finfo != null)
                {
                    // Configured directories that do not exist are dropped silently; only existing
                    // ones reach the translator.
                    System.Collections.Generic.List<System.IO.DirectoryInfo> additionalModelDirectories = new System.Collections.Generic.List<System.IO.DirectoryInfo>();
                    for (int i = 0; i < config.AdditionalModelDirectories.Count; i++)
                    {
                        System.IO.DirectoryInfo dinfo = new System.IO.DirectoryInfo(config.AdditionalModelDirectories[i]);
                        if (dinfo.Exists)
                        {
                            additionalModelDirectories.Add(dinfo);
                        }
                    }

                    // Call translator
                    spmDB resDB = spmTranslator.TranslateFromFilePath(finfo.FullName, additionalModelDirectories, System.Text.Encoding.GetEncoding(config.Encoding));

                    // Write database to result file
                    string resFilePath = finfo.Directory.FullName + System.IO.Path.DirectorySeparatorChar.ToString()
                                        + (config.SPBaseDirectory != string.Empty ? (config.SPBaseDirectory + System.IO.Path.DirectorySeparatorChar.ToString()) : "")
                                        + resDB.DataBaseName + ".spd";

                    // The output path is the source model's directory, then the optional
                    // SPBaseDirectory subfolder, then the translated DataBaseName plus ".spd".
                    // Example: /p/Box.spm with "spd" and name "Box" gives /p/spd/Box.spd.
                    // GetSPDFilePath builds the name from RootModelCode instead, so other commands
                    // find this file only when the two names agree.
                    System.IO.FileInfo resFileInfo = new System.IO.FileInfo(resFilePath);
                    if (!resFileInfo.Directory.Exists)
                    {
                        // Creates the subfolder, for example "spd", on the first translation so
                        // that the write below has a target directory.
                        System.IO.Directory.CreateDirectory(resFileInfo.Directory.FullName);
                    }
                    Program.SayInfo("Записываем файл: " + resFilePath);
                    // The value returned by the write call is shown to the user as the file size.
                    long resSize = spmDBManager.WriteToBinaryFile(resFilePath, resDB);
                    Program.SayInfo("Файл записан! (Размер: " + resSize.ToString() + ")");
                }
            }

            // Print content of database file
            if (args[0].ToLower() == "print")
            {
                // The path is resolved, and its messages printed, even when no section name
                // follows; in that case nothing else happens.
                string spdPath = Program.GetSPDFilePath();
                if (args.Length > 1)
                {
                    Program.SayInfo("Загрузка файла: " + spdPath);
                    // Returning here ends the whole program, not just this command.
                    if (spdPath == string.Empty)
                    {
                        Program.SayError("Не правильный путь до файла с базой");
                        return;
                    }
                    spmDB db = spmDBManager.ReadFromBinaryFile(spdPath);
                    Program.SayInfo("Загрузка файла завершена");

                    string razdelName = args[1];
                    // The default range is the whole section, 1 to its maximum index. An argument
                    // that fails to parse is set to 0 by TryParse, so "spm print SPEC x" starts at
                    // 0 and is then raised to 1 below.
                    int idx1 = 1;
                    int idx2 = spmDBManager.GetRazdelMaxIndex(db, razdelName);
                    if (args.Length > 2)
                    {
                        Int32.TryParse(args[2], out idx1);
                    }
                    if (args.Length > 3)
                    {
                        Int32.TryParse(args[3], out idx2);
                    }

                    // The requested end is checked against the section's actual size, and a
                    // mismatch is reported.
                    if (idx2 > spmDBManager.GetRazdelMaxIndex(db, razdelName))
                    {
                        Program.SayError("Фактический размер раздела (" + spmDBManager.GetRazdelMaxIndex(db, razdelName).ToString() + ") меньше указанного (" + idx2.ToString() + ")");
                    }

                    // Indices are 1-based. A start below 1 is reported and replaced by 1, so
                    // printing still goes ahead.
                    if (idx1 < 1)
                    {
                        Program.SayError("Индекс начала не может быть меньше значения 1");
                        idx1 = 1;
                    }


                    Console.WriteLine(string.Format("{0}\t{1}\t{2}", "Раздел", "Индекс", "Значение"));

                    // The same section name may appear in several typed dictionaries. Each one
                    // that holds it prints its own block, so a single name can produce several
                    // runs of rows.
                    if (db.IntValues.ContainsKey(razdelName))
                    {
                        for (int i = idx1; i <= idx2; i++)
                        {
                            Console.WriteLine(string.Format("{0}\t{1}\t{2}", razdelName, i, spmDBManager.GetIntValue(db, razdelName, i)));
                        }
                    }
                    if (db.StringValues.ContainsKey(razdelName))
                    {
                        for (int i = idx1; i <= idx2; i++)
                        {
                            Console.WriteLine(string.Format("{0}\t{1}\t{2}", razdelName, i, spmDBManager.GetStringValue(db, razdelName, i)));
                        }
                    }
                    if (db.FloatValues.ContainsKey(razdelName))
                    {
                        for (int i = idx1; i <= idx2; i++)
                        {
                            Console.WriteLine(string.Format("{0}\t{1}\t{2}", razdelName, i, spmDBManager.GetFloatValue(db, razdelName, i)));
                        }
                    }
                    if (db.DoubleValues.ContainsKey(razdelName))
                    {
                        for (int i = idx1; i <= idx2; i++)
                        {
                            Console.WriteLine(string.Format("{0}\t{1}\t{2}", razdelName, i, spmDBManager.GetDoubleValue(db, razdelName, i)));
                        }
                    }
                    if (db.BoolValues.ContainsKey(razdelName))
                    {
                        for (int i = idx1; i <= idx2; i++)
                        {
                            Console.WriteLine(string.Format("{0}\t{1}\t{2}", razdelName, i, spmDBManager.GetBoolValue(db, razdelName, i)));
                        }
                    }
                    if (db.IntArrayValues.ContainsKey(razdelName))
                    {
                        for (int i = idx1; i <= idx2; i++)
                        {
                            // Array sections print one row per element. The section index is
                            // 1-based and the element index in brackets is 0-based, e.g. "SPEC  2
                            // [0]:  5".
                            System.Collections.Generic.List<int> valsList = spmDBManager.GetIntArrayValue(db, razdelName, i);
                            for (int j = 0; j < valsList.Count; j++)
                            {
                                Console.WriteLine(string.Format("{0}\t{1}\t[{2}]:\t{3}", razdelName, i, j, valsList[j]));
                            }
                        }
                    }
                    if (db.StringArrayValues.ContainsKey(razdelName))
                    {
                        for (int i = idx1; i <= idx2; i++)
                        {
                            System.Collections.Generic.List<string> valsList = spmDBManager.GetStringArrayValue(db, razdelName, i);
                            for (int j = 0; j < valsList.Count; j++)
                            {
                                Console.WriteLine(string.Format("{0}\t{1}\t[{2}]:\t{3}", razdelName, i, j, valsList[j]));
                            }
                        }
                    }
                    if (db.FloatArrayValues.ContainsKey(razdelName))
                    {
                        for (int i = idx1; i <= idx2; i++)
                        {
                            System.Collections.Generic.List<float> valsList = spmDBManager.GetFloatArrayValue(db, razdelName, i);
                            for (int j = 0; j < valsList.Count; j++)
                            {
                                Console.WriteLine(string.Format("{0}\t{1}\t[{2}]:\t{3}", razdelName, i, j, valsList[j]));
                            }
                        }
                    }
                    if (db.DoubleArrayValues.ContainsKey(razdelName))
                    {
                        for (int i = idx1; i <= idx2; i++)
                        {
                            System.Collections.Generic.List<double> valsList = spmDBManager.GetDoubleArrayValue(db, razdelName, i);
                            for (int j = 0; j < valsList.Count; j++)
                            {
                                Console.WriteLine(string.Format("{0}\t{1}\t[{2}]:\t{3}", razdelName, i, j, valsList[j]));
                            }
                        }
                    }
                    if (db.BoolArrayValues.ContainsKey(razdelName))
                    {
                        for (int i = idx1; i <= idx2; i++)
                        {
                            System.Collections.Generic.List<bool> valsList = spmDBManager.GetBoolArrayValue(db, razdelName, i);
                            for (int j = 0; j < valsList.Count; j++)
                            {
                                Console.WriteLine(string.Format("{0}\t{1}\t[{2}]:\t{3}", razdelName, i, j, valsList[j]));
                            }
                        }
                    }
                }
            }

            // Print list in Database file
            if (args[0].ToLower() == "list")
            {
                // Unlike the command itself, the option is compared case-sensitively. Any option
                // other than the four listed loads the file and prints nothing.
                string spdPath = Program.GetSPDFilePath();
                if (args.Length > 1)
                {
                    Program.SayInfo("Загрузка файла: " + spdPath);
                    if (spdPath == string.Empty)
                    {
                        Program.SayError("Не правильный путь до файла с базой");
                        return;
                    }
                    spmDB db = spmDBManager.ReadFromBinaryFile(spdPath);
                    Program.SayInfo("Загрузка файла завершена");

                    string lastArg = args[1];

                    if (
                        lastArg == "razdel"
                     || lastArg == "razdels"
                     || lastArg == "table"
                     || lastArg == "tables"
                    )
                    {
                        // The count returned is the sum over all typed dictionaries, so a name
                        // present in two of them counts twice.
                        int allRazdelsCount = PrintRazdelsList(db);

                        Program.SayInfo("Всего разделов: " + allRazdelsCount.ToString());
                    }
                }
            }

            // Do parametrical calculation for model in Database file
            if (args[0].ToLower() == "par")
            {
                // "par" overwrites the same .spd file it reads; no separate output file is
                // produced.
                string spdPath = Program.GetSPDFilePath();
                Program.SayInfo("Загрузка файла: " + spdPath);
                if (spdPath == string.Empty)
                {
                    Program.SayError("Не правильный путь до файла с базой");
                    return;
                }
                spmDB db = spmDBManager.ReadFromBinaryFile(spdPath);
                Program.SayInfo("Загрузка файла завершена");

                Program.SayInfo("CurrencyDecimalSeparator=" + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);

                bool debugEnable = false;
                // Debug mode is turned on only by a second argument equal to "debug", ignoring
                // surrounding spaces and letter case.
                if (args.Length > 1 && args[1].Trim().ToLower() == "debug")
                    debugEnable = true;

                spmParametrical par = new spmParametrical(debugEnable); 
                par.Perform(db, 1);

                Program.SayInfo("Записываем файл: " + spdPath);
                // Saves the database after Perform has run on it, replacing the original file.
                long resSize = spmDBManager.WriteToBinaryFile(spdPath, db);
                Program.SayInfo("Файл записан! (Размер: " + resSize.ToString() + ")");
            }

            // Export spb (old binary format) from Database file
            if (args[0].ToLower() == "exp" && args.Length > 1)
            {
                // Only the exact, case-sensitive option "spb" is handled; "exp" with anything else
                // does nothing.
                if (args[1] == "spb")
                {
                    string spdPath = Program.GetSPDFilePath();
                    Program.SayInfo("Загрузка файла: " + spdPath);
                    if (spdPath == string.Empty)
                    {
                        Program.SayError("Не правильный путь до файла с базой");
                        return;
                    }
                    spmDB db = spmDBManager.ReadFromBinaryFile(spdPath);
                    Program.SayInfo("Загрузка файла завершена");

                    // For each string section, its companion int-array section gets one [length,
                    // start] pair per index, where start is a 1-based running offset as if the
                    // strings were joined end to end. Example: NAME "AB", "CDE" gives STNAM[1] =
                    // [2, 1] and STNAM[2] = [3, 3].
                    int maxIndex = spmDBManager.GetRazdelMaxIndex(db, "NAME");

                    int calcStartVal = 1;
                    // When the section's maximum index is 0, the loop writes nothing for it.
                    for (int i = 1; i <= maxIndex; i++)
                    {
                        string curStr = spmDBManager.GetStringValue(db, "NAME", i);
                        spmDBManager.SetIntArrayValue(db, "STNAM", i, new System.Collections.Generic.List<int>() { curStr.Length, calcStartVal });
                        calcStartVal += curStr.Length;
                    }

                    // Same layout for the next section. calcStartVal is reset to 1 so that each
                    // section's offsets start over.
                    maxIndex = spmDBManager.GetRazdelMaxIndex(db, "svZPAR");
                    calcStartVal = 1;
                    for (int i = 1; i <= maxIndex; i++)
                    {
                        string curStr = spmDBManager.GetStringValue(db, "svZPAR", i);
                        spmDBManager.SetIntArrayValue(db, "svSZPR", i, new System.Collections.Generic.List<int>() { curStr.Length, calcStartVal });
                        calcStartVal += curStr.Length;
                    }

                    maxIndex = spmDBManager.GetRazdelMaxIndex(db, "ZPAR");
                    calcStartVal = 1;
                    for (int i = 1; i <= maxIndex; i++)
                    {
                        string curStr = spmDBManager.GetStringValue(db, "ZPAR", i);
                        spmDBManager.SetIntArrayValue(db, "STZPAR", i, new System.Collections.Generic.List<int>() { curStr.Length, calcStartVal });
                        calcStartVal += curStr.Length;
                    }

                    maxIndex = spmDBManager.GetRazdelMaxIndex(db, "FOR");
                    calcStartVal = 1;
                    for (int i = 1; i <= maxIndex; i++)
                    {
                        string curStr = spmDBManager.GetStringValue(db, "FOR", i);
                        spmDBManager.SetIntArrayValue(db, "STZFOR", i, new System.Collections.Generic.List<int>() { curStr.Length, calcStartVal });
                        calcStartVal += curStr.Length;
                    }
                        
                    maxIndex = spmDBManager.GetRazdelMaxIndex(db, "IDEN");
                    calcStartVal = 1;
                    for (int i = 1; i <= maxIndex; i++)
                    {
                        string curStr = spmDBManager.GetStringValue(db, "IDEN", i);
                        spmDBManager.SetIntArrayValue(db, "STIDEN", i, new System.Collections.Generic.List<int>() { curStr.Length, calcStartVal });
                        calcStartVal += curStr.Length;
                    }
                        
                    maxIndex = spmDBManager.GetRazdelMaxIndex(db, "KMPR");
                    calcStartVal = 1;
                    for (int i = 1; i <= maxIndex; i++)
                    {
                        string curStr = spmDBManager.GetStringValue(db, "KMPR", i);
                        spmDBManager.SetIntArrayValue(db, "STKMPR", i, new System.Collections.Generic.List<int>() { curStr.Length, calcStartVal });
                        calcStartVal += curStr.Length;
                    }

                    // The .spb file is written next to the .spd file, with only the extension
                    // changed. The offset tables filled above are already in db when it is
                    // converted into the segment object that is then passed on.
                    vsegmCS.TSegmBase segm = null;
                    vsegmCS.VBaz.baz_forbz(out segm, "spm.bz", System.IO.Path.ChangeExtension(spdPath, ".spb"));
                    segm = vsegmCS.convert.convertToSegm(db, segm);
                    vsegmCS.VBaz.baz_wykbz(segm);

                    Program.SayInfo("Сохранили СПБ: " + System.IO.Path.ChangeExtension(spdPath, ".spb"));
                }
            }
        }

        /// <summary>
        /// Prints each typed dictionary as its own group, headed by its type and skipped entirely
        /// when it has no keys. Numbering restarts at 01 in every group. The return value is the
        /// total number of keys across all ten dictionaries.
        /// </summary>
        private static int PrintRazdelsList(spmDB db)
        {
            int allRazdelsCount = 0;

            Console.WriteLine(string.Format("{0}\t{1}\t{2}", "##", "Имя", "Кол-во элементов"));

            // Keys are copied into an array so they can be numbered by position; the order follows
            // the dictionary's enumeration.
            string[] allKeys = new string[db.IntValues.Keys.Count];
            db.IntValues.Keys.CopyTo(allKeys, 0);
            if (allKeys.Length > 0)
            {
                Console.WriteLine("Данные целочисленных разделов:");
                for (int i = 0; i < allKeys.Length; i++)
                {
                    // {0:00} gives two-digit numbering, and the last column is the number of
                    // entries stored in that section.
                    Console.WriteLine(string.Format("{0:00}\t{1}\t{2}", i + 1, allKeys[i], db.IntValues[allKeys[i]].Count));
                }
                allRazdelsCount += allKeys.Length;
            }

            allKeys = new string[db.StringValues.Keys.Count];
            db.StringValues.Keys.CopyTo(allKeys, 0);
            if (allKeys.Length > 0)
            {
                Console.WriteLine("Данные строковых разделов:");
                for (int i = 0; i < allKeys.Length; i++)
                {
                    Console.WriteLine(string.Format("{0:00}\t{1}\t{2}", i + 1, allKeys[i], db.StringValues[allKeys[i]].Count));
                }
                allRazdelsCount += allKeys.Length;
            }

            allKeys = new string[db.FloatValues.Keys.Count];
            db.FloatValues.Keys.CopyTo(allKeys, 0);
            if (allKeys.Length > 0)
            {
                Console.WriteLine("Данные вещественных разделов:");
                for (int i = 0; i < allKeys.Length; i++)
                {
                    Console.WriteLine(string.Format("{0:00}\t{1}\t{2}", i + 1, allKeys[i], db.FloatValues[allKeys[i]].Count));
                }
                allRazdelsCount += allKeys.Length;
            }

            allKeys = new string[db.DoubleValues.Keys.Count];
            db.DoubleValues.Keys.CopyTo(allKeys, 0);
            if (allKeys.Length > 0)
            {
                Console.WriteLine("Данные вещественных разделов повышенной точности:");
                for (int i = 0; i < allKeys.Length; i++)
                {
                    Console.WriteLine(string.Format("{0:00}\t{1}\t{2}", i + 1, allKeys[i], db.DoubleValues[allKeys[i]].Count));
                }
                allRazdelsCount += allKeys.Length;
            }

            allKeys = new string[db.BoolValues.Keys.Count];
            db.BoolValues.Keys.CopyTo(allKeys, 0);
            if (allKeys.Length > 0)
            {
                Console.WriteLine("Данные булевых разделов:");
                for (int i = 0; i < allKeys.Length; i++)
                {
                    Console.WriteLine(string.Format("{0:00}\t{1}\t{2}", i + 1, allKeys[i], db.BoolValues[allKeys[i]].Count));
                }
                allRazdelsCount += allKeys.Length;
            }
                
            allKeys = new string[db.IntArrayValues.Keys.Count];
            db.IntArrayValues.Keys.CopyTo(allKeys, 0);
            if (allKeys.Length > 0)
            {
                Console.WriteLine("Данные целочисленных разделов с массивами:");
                for (int i = 0; i < allKeys.Length; i++)
                {
                    Console.WriteLine(string.Format("{0:00}\t{1}\t{2}", i + 1, allKeys[i], db.IntArrayValues[allKeys[i]].Count));
                }
                allRazdelsCount += allKeys.Length;
            }

            allKeys = new string[db.StringArrayValues.Keys.Count];
            db.StringArrayValues.Keys.CopyTo(allKeys, 0);
            if (allKeys.Length > 0)
            {
                Console.WriteLine("Данные строковых разделов с массивами:");
                for (int i = 0; i < allKeys.Length; i++)
                {
                    Console.WriteLine(string.Format("{0:00}\t{1}\t{2}", i + 1, allKeys[i], db.StringArrayValues[allKeys[i]].Count));
                }
                allRazdelsCount += allKeys.Length;
            }

            allKeys = new string[db.FloatArrayValues.Keys.Count];
            db.FloatArrayValues.Keys.CopyTo(allKeys, 0);
            if (allKeys.Length > 0)
            {
                Console.WriteLine("Данные вещественных разделов с массивами:");
                for (int i = 0; i < allKeys.Length; i++)
                {
                    Console.WriteLine(string.Format("{0:00}\t{1}\t{2}", i + 1, allKeys[i], db.FloatArrayValues[allKeys[i]].Count));
                }
                allRazdelsCount += allKeys.Length;
            }

            allKeys = new string[db.DoubleArrayValues.Keys.Count];
            db.DoubleArrayValues.Keys.CopyTo(allKeys, 0);
            if (allKeys.Length > 0)
            {
                Console.WriteLine("Данные вещественных разделов с массивами повышенной точности:");
                for (int i = 0; i < allKeys.Length; i++)
                {
                    Console.WriteLine(string.Format("{0:00}\t{1}\t{2}", i + 1, allKeys[i], db.DoubleArrayValues[allKeys[i]].Count));
                }
                allRazdelsCount += allKeys.Length;
            }

            allKeys = new string[db.BoolArrayValues.Keys.Count];
            db.BoolArrayValues.Keys.CopyTo(allKeys, 0);
            if (allKeys.Length > 0)
            {
                Console.WriteLine("Данные булевых разделов с массивами:");
                for (int i = 0; i < allKeys.Length; i++)
                {
                    Console.WriteLine(string.Format("{0:00}\t{1}\t{2}", i + 1, allKeys[i], db.BoolArrayValues[allKeys[i]].Count));
                }
                allRazdelsCount += allKeys.Length;
            }

            return allRazdelsCount;
        }

        /// <summary>
        /// Writes the same line to the log and to the console. The time is shown down to the
        /// millisecond, and the label is right-aligned in 14 characters, so a 10-letter label gets
        /// 4 leading spaces.
        /// </summary>
        private static void SayInfo(string msg)
        {
            DateTime currTime = DateTime.Now;
            string fullMsg = $"[--TOOLS-->{currTime.Hour:00}:{currTime.Minute:00}:{currTime.Second:00}.{currTime.Millisecond:000}] {"Информация",14}: {msg}";
            _log.Info(fullMsg);
            Console.WriteLine(fullMsg);
        }

        /// <summary>
        /// Uses the same format and the same logger call as SayInfo; only the label differs.
        /// </summary>
        private static void SayError(string msg)
        {
            DateTime currTime = DateTime.Now;
            string fullMsg = $"[--TOOLS-->{currTime.Hour:00}:{currTime.Minute:00}:{currTime.Second:00}.{currTime.Millisecond:000}] {"Ошибка",14}: {msg}";
            _log.Info(fullMsg);
            Console.WriteLine(fullMsg);
        }

        /// <summary>
        /// Builds the .spd path as the root model's directory, then the optional SPBaseDirectory
        /// subfolder, then RootModelCode plus ".spd". Example: working dir /p, code "Box", "spd"
        /// gives /p/spd/Box.spd. It returns an empty string, after a plain console message, when no
        /// code is configured or the file does not exist.
        /// </summary>
        private static string GetSPDFilePath()
        {
            string res = string.Empty;
            spmProjectConfig config = (spmProjectConfig)SettingsManager.GetSettings("spmProject", false, workingDir, typeof(spmProjectConfig));

            System.IO.FileInfo finfo = null;
            if (config.RootModelCode != string.Empty)
            {
                // A relative file name, so its directory resolves to the current working
                // directory.
                finfo = new System.IO.FileInfo(config.RootModelCode + ".spm");
            }
            if (finfo == null)
            {
                Console.WriteLine("Нет файла");
                return res;
            }

            res = finfo.Directory.FullName + System.IO.Path.DirectorySeparatorChar.ToString()
                                        + (config.SPBaseDirectory != string.Empty ? (config.SPBaseDirectory + System.IO.Path.DirectorySeparatorChar.ToString()) : "")
                                        + config.RootModelCode + ".spd";

            finfo = new System.IO.FileInfo(res);
            if (!finfo.Exists)
            {
                Console.WriteLine("Файл не найден!");
                res = string.Empty;
                return res;
            }

            return res;
        }

        /// <summary>
        /// Shown only when the program is started with no arguments.
        /// </summary>
        private static string GetUsageString()
        {
            return string.Empty
                + "Подсистема команд СП-Моделера (учебная версия)" + Environment.NewLine
                + "(c) Вектор-Лаб, 2017-2021" + Environment.NewLine
                + Environment.NewLine
                + "Использование: spm [команда] [дополнительные опции команды]" + Environment.NewLine
                + Environment.NewLine
                + "Команды:" + Environment.NewLine
                + " init  - Инициализация файла настроек в текущей рабочей директории" + Environment.NewLine
                + " trn   - Запуск транслятора" + Environment.NewLine
                + " str   - Процедура расчета структуры модели (в разработке)" + Environment.NewLine
                + " par   - Выполнение параметрического расчета" + Environment.NewLine
                + " geo   - Расчет геометрических элементов (в разработке)" + Environment.NewLine
                + " list  - Вывод перечней в зависимости от дополнительной опции команды:" + Environment.NewLine
                + "         razdel - Перечень разделов с данными" + Environment.NewLine
                + " print - Вывод содержания раздела где дополнительной опцией является имя раздела" + Environment.NewLine
                + "         Например: spm print SPEC     - Значения всех элементов в разделе" + Environment.NewLine
                + "                   spm print SPEC 4 8 - Значения только с 4-го по 8-ой элемент" + Environment.NewLine
                + " info  - Информация по текущему окружению" + Environment.NewLine
                + " wview - Запуск web инструментов для отображения данных" + Environment.NewLine
                + Environment.NewLine
                ;
        }

        private static bool hasLic()
        {
            return true;
        }

        private static void DoTRN()
        {
            spmProjectConfig projConfig = (spmProjectConfig)SettingsManager.GetSettings("spmProject", false, workingDir, typeof(spmProjectConfig));
            string resPath = string.Empty;
        }

    }
}
