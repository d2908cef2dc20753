/*
 * Runs CreateFileVersions.exe under Mono in a new folder and checks the versionFile.v manifest it
 * leaves there. The manifest is a UTF-8 byte order mark, then a header record, then one record per
 * kept file, each ending in ':' with fields split by '?'.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Enterprise.Tests.Tools
{
    public class CreateFileVersionsTests
    {
        [Fact]
        public void Manifest_lists_its_own_folder_and_direct_subfolders_as_015_reads_them()
        {
            ToolRun.EnsureDisplay();
            var dir = ToolRun.NewFolder("cfv");
            File.Copy(Path.Combine(ToolRun.Bin, "CreateFileVersions.exe"), Path.Combine(dir, "CreateFileVersions.exe"));
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            // None of these names gets a record in the expected list below, so each must be left
            // out of the manifest.
            foreach (var skipped in new[] { "x.pdb", "x.tlb", "Afiliaciones.xml", "old.dll.backup" })
                File.WriteAllText(Path.Combine(dir, skipped), "s");
            Directory.CreateDirectory(Path.Combine(dir, "Stunnel"));
            File.WriteAllText(Path.Combine(dir, "Stunnel", "stunnel.conf"), "c");
            Directory.CreateDirectory(Path.Combine(dir, "img"));
            File.WriteAllText(Path.Combine(dir, "img", "logo.png"), "i");
            // A stale manifest is already present; it gets no record of its own and its old
            // content does not survive.
            File.WriteAllText(Path.Combine(dir, "versionFile.v"), "stale:");

            for (var run = 0; run < 2; run++)   // a second run rewrites the manifest, it does not append
                Assert.Equal(0, ToolRun.Mono(Path.Combine(dir, "CreateFileVersions.exe"), "", ToolRun.Bin));

            var bytes = File.ReadAllBytes(Path.Combine(dir, "versionFile.v"));
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
            // Every record ends with ':', so the split yields the header first and an empty string
            // last. The records in between are sorted ordinally so the check does not depend on
            // the order the tool writes them.
            var records = Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3).Split(':');
            Assert.Equal("Name?md5?folder?extra1?extra2?extra3?1.0.0.0", records[0]);
            Assert.Equal("", records.Last());
            Assert.Equal(new[]
            {
                "CreateFileVersions.exe?1.0.0.0?" + dir + "/?All??",
                "a.txt??" + dir + "/?All??",
                "stunnel.conf??" + dir + "/Stunnel\\?All?StunnelFile?",
            }, records.Skip(1).Take(records.Length - 2).OrderBy(r => r, System.StringComparer.Ordinal));
            Directory.Delete(dir, true);
        }
    }
}
