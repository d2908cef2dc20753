/*
 * Builds a version manifest for the files in the program's own folder and its direct subfolders.
 * Main deletes earlier output files, then scans the root folder and each subfolder through
 * addFile. addFile fills six parallel lists with one entry per accepted file. Main then writes a
 * header followed by one '?'-separated record per file, each ending in ':', to versionFile.v.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace CreateFileVersions {
    static class Program {
        /// <summary>
        /// Written once before the records, with the same '?' field separator and ':' terminator as
        /// each record.
        /// </summary>
        private static string header = "Name?md5?folder?extra1?extra2?extra3?1.0.0.0:";
        /// <summary>
        /// These six lists are filled in lockstep: every addFile iteration that passes the skip
        /// checks adds exactly one item to each list, so index i describes the same file in all
        /// six.
        /// </summary>
        static List<String> name = new List<string>();
        static List<String> md5Values = new List<string>();
        static List<String> folder = new List<string>();
        static List<String> extra1 = new List<string>();
        static List<String> extra2 = new List<string>();
        static List<String> extra3 = new List<string>();
        static List<String> StunnelData = new List<string>();
        /// <summary>
        /// The folder this program runs from: 015 downloads it into the relay's folder, runs it there
        /// and reads versionFile.v back from that folder.
        /// </summary>
        static string rootFolder;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() {
            rootFolder = Application.StartupPath + "/";
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Both outputs are removed first because the manifest is built with AppendAllText; a
            // leftover versionFile.v would otherwise keep its old header and records ahead of the
            // new ones.
            if (File.Exists(rootFolder + @"versionFileNew.v"))
            {
                File.Delete(rootFolder + @"versionFileNew.v");
            }

            if (File.Exists(rootFolder + @"versionFile.v"))
            {
                File.Delete(rootFolder + @"versionFile.v");
            }

            string src = rootFolder;
            DirectoryInfo dInfo = new DirectoryInfo(src);
            var files = dInfo.GetFiles();
            var subFolders = dInfo.GetDirectories();
            addFile(files, src);
            if (subFolders.Length != 0)
            {
                for (int i = 0; i < subFolders.Length; i++)
                {
                    addFolder(subFolders[i]);
                }
            }
            // The header must be appended before the loop so that it comes first in the file.
            File.AppendAllText(src + @"\versionFile.v", header, Encoding.UTF8);

            for(int i = 0; i < name.Count; i++)
            {
                // For example, a versioned exe in the root gives name?version?rootFolder?All??:
                // because its extra2 and extra3 are empty.
                var endString = name[i] + "?" + md5Values[i] + "?" + folder[i] + "?"  + extra1[i] + "?" + extra2[i] + "?" + extra3[i] + ":";

                File.AppendAllText(src + @"\versionFile.v", endString, Encoding.UTF8);
            }

            Environment.Exit(0);
        }

        public static void addFolder(DirectoryInfo dInfo)
        {
            var files = dInfo.GetFiles();
            // The path is rebuilt from the root plus the folder name, which matches the real
            // location only for direct children of the root.
            var src = rootFolder + dInfo.Name + @"\";

            addFile(files, src);

        }

        /// <summary>
        /// path must be the folder holding the files in f, since the version lookup opens path +
        /// name.
        /// </summary>
        public static void addFile(FileInfo[] f, string path)
        {
            for (int i = 0; i < f.Length; i++)
            {
                
                // return, not continue: the first file whose directory name contains "img" ends
                // the call, so no file from that array after it is listed.
                if(f[i].DirectoryName.Contains("img"))
                {
                    return;
                }
                // These are substring tests, so any name containing ".pdb" anywhere, not only as
                // its extension, is skipped.
                if (f[i].Name.Contains("Afiliaciones") || f[i].Name.Contains(".backup") || f[i].Name.Contains(".pdb") || f[i].Name.Contains(".tlb")) continue;
                // FileVersion is null for files without version info; string concatenation then
                // writes an empty second field.
                var version = FileVersionInfo.GetVersionInfo(path + f[i].Name).FileVersion;
                name.Add(f[i].Name);
                if (!f[i].DirectoryName.Contains("Stunnel"))
                {
                    if (f[i].DirectoryName.Contains("img"))
                    {
                        md5Values.Add(version);
                    }
                    else
                    {
                        var fmd = File.OpenRead(path + name.ElementAt(name.Count - 1));
                        switch (f[i].Name)
                        {
                            case "AppConfigEncryp.xml":
                                md5Values.Add(version);
                                break;
                            case "stunnel.conf":
                                md5Values.Add(version);
                                break;
                            default:
                                md5Values.Add(version);
                                break;

                        }
                        fmd.Close();
                    }
                }
                else
                {
                    md5Values.Add(version);
                }
                
                folder.Add(path);
                extra1.Add("All");
                // "Stunnel" is tested first, so a path containing both words is tagged
                // StunnelFile; the match is case-sensitive.
                if(path.Contains("Stunnel") || path.Contains("img"))
                {
                    if(path.Contains("Stunnel"))
                    {
                        extra2.Add("StunnelFile");
                    }
                    else
                    {
                        extra2.Add("imgFile");
                    }
                }
                else
                {
                    extra2.Add("");
                }
                extra3.Add("");
            }
        }
    }
}
