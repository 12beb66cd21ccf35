/*
 * Creates new temporary folders, writes .spm model files into them, and runs the built spm.dll
 * through the dotnet host with that folder as the working directory. Each command therefore sees
 * that folder's spmProject.json and models. Start leaves the process running with standard input
 * and output redirected. Run closes input, reads all output and waits for the process to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace obdera.spm.Tests
{
    /// <summary>
    /// Запуск собранной программы spm в отдельном каталоге с моделями теста
    /// </summary>
    public static class SpmTestHelper
    {
        public static string NewFolder()
        {
            // A GUID in "N" format gives every test its own folder name without hyphens.
            string dir = Path.Combine(Path.GetTempPath(), "spm-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Пишет файлы моделей: пары "путь без .spm", "текст"
        /// </summary>
        public static void WriteModels(string dir, params string[] codeAndText)
        {
            // The arguments are taken in (path, text) pairs; an odd count fails on the last path.
            for (int i = 0; i < codeAndText.Length; i += 2)
            {
                string path = Path.Combine(dir, codeAndText[i] + ".spm");
                // Creates subfolders such as lib for paths like "lib/c".
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, codeAndText[i + 1]);
            }
        }

        /// <summary>
        /// Модель трех уровней: table (здесь) - leg (здесь) - foot (в дополнительном каталоге lib)
        /// </summary>
        public static string WriteTableModel()
        {
            string dir = NewFolder();
            WriteModels(dir,
                "table", "name Стол\nL = 1200 // Длина\nDX = L\nDY = 600\nDZ = 20\nZ = 700\nuse leg X = L - 50, DZ = Z\n",
                "leg", "X = 0\nDX = 50\nDY = 50\nDZ = 100\nuse foot W = DX / 2\n",
                "lib/foot", "name Опора\nW = 1\nDX = W\nDY = W\nDZ = 10\nZ = -10\n");
            // The path is serialized as JSON so that backslashes in Windows paths are escaped
            // inside the config.
            File.WriteAllText(Path.Combine(dir, "spmProject.json"),
                "{ \"AdditionalModelDirectories\": [ " + System.Text.Json.JsonSerializer.Serialize(Path.Combine(dir, "lib")) + " ] }");
            return dir;
        }

        public static Process Start(string dir, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            // spm.dll is expected to sit next to the test assembly.
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "spm.dll"));
            foreach (string arg in args)
            {
                psi.ArgumentList.Add(arg);
            }
            return Process.Start(psi);
        }

        public static string Run(string dir, params string[] args)
        {
            using (Process p = Start(dir, args))
            {
                // Closing input first means a command that reads a line gets end of input instead
                // of waiting.
                p.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full pipe buffer cannot leave
                // both processes waiting on each other.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
