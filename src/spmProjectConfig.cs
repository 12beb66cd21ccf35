/*
 * Project settings read and written through SettingsManager. The defaults are no root model code,
 * one extra model directory "sys" beside the executable, output subfolder "spd", and Encoding set
 * to the UTF-8 code page number, which "trn" passes to Encoding.GetEncoding.
 */
using System.Collections.Generic;

namespace obdera.spm
{
    public class spmProjectConfig
    {
        public string RootModelCode { get; set; }

        public List<string> AdditionalModelDirectories { get; set; }

        public string SPBaseDirectory { get; set; }

        public int Encoding { get; set; }

        public spmProjectConfig()
        {
            RootModelCode = string.Empty;
            AdditionalModelDirectories = new List<string>();
            AdditionalModelDirectories.Add(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)
                                        + System.IO.Path.DirectorySeparatorChar.ToString() + "sys");
            SPBaseDirectory = "spd";
            Encoding = System.Text.Encoding.UTF8.CodePage;
        }
    }
}
