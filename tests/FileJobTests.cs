/*
 * Exercises the file and folder helpers of FileHandler, plus two file calls of ElravioMain,
 * against a temporary folder that belongs to one test. xUnit builds a new instance for each test,
 * so the constructor creates the folder and Dispose deletes it recursively along with everything
 * the test wrote. Put writes files into that folder, and Walk turns the index-based listing calls
 * into sorted name lists. Most FileHandler calls signal failure through a false or empty result
 * and an out message, which lands in the shared err field. Tests then look in err for the name of
 * the failing method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using IxriZa;
using Xunit;

namespace IxriZa.Tests
{
    public class FileJobTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp path gives each test instance its own folder, so no test
        /// sees another's files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly FileHandler fh = new FileHandler();
        /// <summary>
        /// Every FileHandler call in these tests writes its out message here, so err holds only the
        /// message of the latest call.
        /// </summary>
        private string err;

        public FileJobTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Returns the full path. Creating the parent first lets names such as "out/dest.txt" work,
        /// and File.WriteAllText replaces an existing file, which lets a test recreate a source it
        /// has just moved away.
        /// </summary>
        private string Put(string name, string text = "x")
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        // Asks for index 0, 1, 2 ... until "" and returns the file names found, sorted.
        private static List<string> Walk(Func<int, string> get)
        {
            var names = new List<string>();
            // The next index is always names.Count, so each call asks for the entry after the last
            // one found. With a.stb and b.stb present, get(0) and get(1) return paths and get(2)
            // returns "", which ends the loop with two names. A call that never returns "" would
            // keep this loop running.
            for (string s; (s = get(names.Count)) != ""; ) names.Add(s);
            // Listing calls may return full paths, so only the file name is kept. Ordinal sorting
            // makes the comparison independent of the order the call happens to enumerate in.
            return names.Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Expected sorted results. c.stbx must be absent, so "*.stb" has to match the extension
        /// exactly and not just as a prefix.
        /// </summary>
        private static readonly string[] Stb = { "a.stb", "b.stb" };
        private static readonly string[] StbAndNew = { "a.stb", "b.stb", "e.stb" };

        [Fact]
        public void EngineGetListOfFilesWalksAFolderByIndexWithAPattern()
        {
            // c.stbx tests the exact-extension rule, and the two files in "other" are for checking
            // that a second folder is listed on its own.
            Put("a.stb"); Put("b.stb"); Put("c.stbx");
            string other = Path.Combine(dir, "other");
            Directory.CreateDirectory(other);
            File.WriteAllText(Path.Combine(other, "o1.stb"), "");
            File.WriteAllText(Path.Combine(other, "o2.stb"), "");
            using (var engine = new ElravioMain())
            {
                Assert.Equal(Stb, Walk(i => engine.GetListOfFiles(i, dir, "*.stb")));
                // Adding e.stb after the first walk and expecting it in the second shows the
                // listing is read again, not kept from earlier calls.
                Put("e.stb");
                Assert.Equal(StbAndNew, Walk(i => engine.GetListOfFiles(i, dir, "*.stb")));
                // Either o1 or o2 may come back at index 1, so only the prefix is checked. This
                // shows the folder argument is honoured even after dir was listed.
                Assert.StartsWith("o", Path.GetFileName(engine.GetListOfFiles(1, other, "*.stb")));
                // A folder that does not exist gives "" rather than an exception.
                Assert.Equal("", engine.GetListOfFiles(0, Path.Combine(dir, "missing"), "*.stb"));
            }
        }

        [Fact]
        public void EngineMoveFileOntoAnExistingNameTakesTheFirstFreeName()
        {
            string src = Put("src.txt", "new");
            // dest.txt and "dest (1).txt" are both taken, so the move must skip to "dest (2).txt".
            Put(Path.Combine("out", "dest.txt"), "old");
            Put(Path.Combine("out", "dest (1).txt"), "old1");
            // Marking the source read-only lets the test check that the moved file comes out
            // writable.
            new FileInfo(src).IsReadOnly = true;
            using (var engine = new ElravioMain())
            {
                engine.MoveFile(src, Path.Combine(dir, "out", "dest.txt"));
            }
            string moved = Path.Combine(dir, "out", "dest (2).txt");
            Assert.False(File.Exists(src));
            Assert.Equal("new", File.ReadAllText(moved));
            Assert.False(new FileInfo(moved).IsReadOnly);
            // The file already at the requested name keeps its old contents, so nothing is
            // overwritten.
            Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "out", "dest.txt")));
        }

        [Fact]
        public void GetListOfFilesWalksAFolderByIndexWithAPattern()
        {
            Put("a.stb"); Put("b.stb"); Put("c.stbx"); Put("d.txt");
            // d.txt and c.stbx must both be left out by the pattern.
            Assert.Equal(Stb, Walk(i => fh.GetListOfFiles(i, dir, "*.stb", out err)));
            Put("e.stb");
            Assert.Equal(StbAndNew, Walk(i => fh.GetListOfFiles(i, dir, "*.stb", out err)));
            Put("f.txt");
            // Both d.txt and f.txt match, and either may sit at index 1, so only the extension is
            // checked.
            Assert.EndsWith(".txt", fh.GetListOfFiles(1, dir, "*.txt", out err));
            // A missing folder gives "", and the message names the method with the spelling
            // "GetListofFiles".
            Assert.Equal("", fh.GetListOfFiles(0, Path.Combine(dir, "missing"), "*", out err));
            Assert.Contains("GetListofFiles", err);
        }

        [Fact]
        public void GetListOfFoldersWalksSubfoldersByIndex()
        {
            // The deep folders sit one level down and must not appear when dir is listed, and
            // file.txt must not count as a folder.
            Directory.CreateDirectory(Path.Combine(dir, "f1", "deep1"));
            Directory.CreateDirectory(Path.Combine(dir, "f1", "deep2"));
            Directory.CreateDirectory(Path.Combine(dir, "f2"));
            Put("file.txt");
            Assert.Equal(new[] { "f1", "f2" }, Walk(i => fh.GetListOfFolders(i, dir, out err)));
            // Either deep1 or deep2 may come back at index 1.
            Assert.StartsWith("deep", Path.GetFileName(fh.GetListOfFolders(1, Path.Combine(dir, "f1"), out err)));
            Assert.Equal("", fh.GetListOfFolders(0, Path.Combine(dir, "missing"), out err));
            Assert.Contains("GetListofFolders", err);
        }

        /// <summary>
        /// Maps an operation name to one of three calls that share a signature, so one theory
        /// covers all of them. Any name other than Copy or Move goes to Rename.
        /// </summary>
        private bool Transfer(string op, string from, string to, bool overwrite)
        {
            switch (op)
            {
                case "Copy": return fh.Copy(from, to, overwrite, out err);
                case "Move": return fh.Move(from, to, overwrite, out err);
                default: return fh.Rename(from, to, overwrite, out err);
            }
        }

        [Theory]
        [InlineData("Copy")]
        [InlineData("Move")]
        [InlineData("Rename")]
        public void CopyMoveRenameIntoANewFolderAndOntoAnExistingFile(string op)
        {
            string src = Put("src.txt", "new");
            // The "sub" folder does not exist yet, so each operation must create the target's
            // folder.
            string target = Path.Combine(dir, "sub", "dst.txt");
            Assert.True(Transfer(op, src, target, false));
            Assert.Equal("new", File.ReadAllText(target));
            // Only Copy leaves the source in place.
            Assert.Equal(op == "Copy", File.Exists(src));

            // Put writes the source again with different text, so an overwrite can be told apart
            // from the old target.
            src = Put("src.txt", "newer");
            Assert.False(Transfer(op, src, target, false));
            // With overwrite false, the call refuses an existing target. Rename reports its error
            // under "Move(", the same as Move.
            Assert.Contains(op == "Copy" ? "Copy(" : "Move(", err);
            Assert.Equal("new", File.ReadAllText(target));
            // The refused call leaves the source where it was.
            Assert.True(File.Exists(src));

            Assert.True(Transfer(op, src, target, true));
            Assert.Equal("newer", File.ReadAllText(target));
            Assert.Equal(op == "Copy", File.Exists(src));

            // A missing source fails even with overwrite true, and err carries the exception
            // type's name.
            Assert.False(Transfer(op, Path.Combine(dir, "missing.txt"), Path.Combine(dir, "m.txt"), true));
            Assert.Contains("FileNotFoundException", err);
        }

        [Fact]
        public void DeleteRemovesAFileAndReportsWhatCannotBeDeleted()
        {
            string f = Put("a.txt");
            Assert.True(fh.Delete(f, out err));
            Assert.False(File.Exists(f));
            // Deleting a file that is already gone still returns true.
            Assert.True(fh.Delete(f, out err));
            // A folder path cannot be deleted through Delete, and the message names it.
            Assert.False(fh.Delete(dir, out err));
            Assert.Contains("Delete(", err);
        }

        [Fact]
        public void ExistsAnswersForFilesAndFolderExistsForFolders()
        {
            string f = Put("a.txt");
            Assert.True(fh.Exists(f));
            // Exists answers only for files, so a folder gives false; FolderExists is the reverse.
            Assert.False(fh.Exists(dir));
            Assert.True(fh.FolderExists(dir, out err));
            Assert.False(fh.FolderExists(f, out err));
            Assert.False(fh.Exists(Path.Combine(dir, "missing")));
        }

        [Fact]
        public void SetFileModifyDateSetsTheTimeOrNamesTheBadInput()
        {
            string f = Put("a.txt");
            var when = new DateTime(2001, 2, 3, 4, 5, 6);
            // The date goes in as text from DateTime.ToString, so the call must parse the current
            // culture's format. The value has whole seconds, which lets the exact comparison with
            // File.GetLastWriteTime (a local time) succeed.
            Assert.True(fh.SetFileModifyDate(f, when.ToString(), out err));
            Assert.Equal(when, File.GetLastWriteTime(f));
            // Text that does not parse and a missing file fail with different messages, and each
            // is checked.
            Assert.False(fh.SetFileModifyDate(f, "not a date", out err));
            Assert.Contains("Invalid Date", err);
            Assert.False(fh.SetFileModifyDate(Path.Combine(dir, "missing"), when.ToString(), out err));
            Assert.Contains("doesn't exist", err);
        }

        [Fact]
        public void FolderCreateEmptyAndDeleteWorkOnANestedTree()
        {
            string top = Path.Combine(dir, "t");
            string nested = Path.Combine(top, "a", "b");
            // One call creates both intermediate levels, a and b.
            Assert.True(fh.FolderCreate(nested, out err));
            Assert.True(Directory.Exists(nested));
            // top holds only folders here and still counts as empty; a file placed directly in it
            // makes it non-empty.
            Assert.True(fh.FolderEmpty(top, out err));
            Put(Path.Combine("t", "f.txt"));
            Assert.False(fh.FolderEmpty(top, out err));
            // A missing folder gives false without any message.
            Assert.False(fh.FolderEmpty(Path.Combine(dir, "missing"), out err));
            Assert.Equal("", err);
            // FolderDelete removes a tree that still has a file in it, and deleting it again
            // returns true.
            Assert.True(fh.FolderDelete(top, out err));
            Assert.False(Directory.Exists(top));
            Assert.True(fh.FolderDelete(top, out err));
            // Put returns a file's path, so "sub" would have to be created under a file, which
            // fails with "CreateFolder(" in err.
            Assert.False(fh.FolderCreate(Path.Combine(Put("file"), "sub"), out err));
            Assert.Contains("CreateFolder(", err);
        }

        [Fact]
        public void SetReadOnlyIsReadBackByGetReadOnly()
        {
            string f = Put("a.txt");
            Assert.True(fh.SetReadOnly(f, true, out err));
            Assert.True(fh.GetReadOnly(f, out err));
            Assert.True(fh.SetReadOnly(f, false, out err));
            Assert.False(fh.GetReadOnly(f, out err));
            Assert.Equal("", err);
            string missing = Path.Combine(dir, "missing");
            // On a missing file, SetReadOnly returns false and leaves err empty, while GetReadOnly
            // returns false and names FileNotFoundException.
            Assert.False(fh.SetReadOnly(missing, true, out err));
            Assert.Equal("", err);
            Assert.False(fh.GetReadOnly(missing, out err));
            Assert.Contains("FileNotFoundException", err);
        }

        [Fact]
        public void SetHideAndGetHideFollowTheHiddenAttribute()
        {
            // Mono on Unix keeps no Hidden bit: it reports a file hidden when its name starts with
            // a dot and ignores setting or clearing the bit.
            bool mono = Type.GetType("Mono.Runtime") != null;
            string f = Put("a.txt");
            Assert.True(fh.SetHide(f, true, out err));
            // Outside Mono the Hidden bit just set must read back as true.
            Assert.Equal(!mono, fh.GetHide(f, out err));
            Assert.True(fh.SetHide(f, false, out err));
            Assert.False(fh.GetHide(f, out err));
            if (mono) Assert.True(fh.GetHide(Put(".dot"), out err));
            string missing = Path.Combine(dir, "missing");
            // As with the read-only pair, setting on a missing file fails silently, while reading
            // fails with a message.
            Assert.False(fh.SetHide(missing, true, out err));
            Assert.Equal("", err);
            Assert.False(fh.GetHide(missing, out err));
            Assert.Contains("GetHide(", err);
        }

        [Theory]
        [InlineData("AB", "AB", true)]
        [InlineData("AB", "AC", false)]
        [InlineData("AB", "ABC", false)]
        public void CompareIsTrueOnlyForEqualBytes(string a, string b, bool same)
        {
            // The "AB" against "ABC" case shows that a file which is a prefix of the other is
            // still different. An empty err shows that a difference is not an error.
            Assert.Equal(same, fh.Compare(Put("a", a), Put("b", b), out err));
            Assert.Equal("", err);
        }

        [Fact]
        public void CompareWithAMissingFileFailsWithAMessage()
        {
            // A missing second file fails the compare and names the method.
            Assert.False(fh.Compare(Put("a"), Path.Combine(dir, "missing"), out err));
            Assert.Contains("Compare(", err);
        }

        [Theory]
        [InlineData(0, Environment.SpecialFolder.UserProfile)]
        [InlineData(3, Environment.SpecialFolder.MyPictures)]
        [InlineData(5, Environment.SpecialFolder.ApplicationData)]
        [InlineData(7, Environment.SpecialFolder.LocalApplicationData)]
        [InlineData(17, Environment.SpecialFolder.CommonApplicationData)]
        public void GetUserFolderMapsACodeToItsSpecialFolder(int code, Environment.SpecialFolder folder)
        {
            // Each code must give the same path as Environment.GetFolderPath for its special
            // folder. Only these five codes are checked.
            Assert.Equal(Environment.GetFolderPath(folder), fh.GetUserFolder(code, out err));
            Assert.Equal("", err);
        }

        [Fact]
        public void GetUserFolderGivesNothingForAnUnknownCode()
        {
            // An unknown code gives "" without any message.
            Assert.Equal("", fh.GetUserFolder(99, out err));
            Assert.Equal("", err);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("s3cret")]
        public void GenerateZipFilePacksTheFolderWithOrWithoutAPassword(string password)
        {
            string src = Path.Combine(dir, "src");
            Put(Path.Combine("src", "a.txt"), "alpha");
            Put(Path.Combine("src", "sub", "b.txt"), "beta");
            string zipPath = Path.Combine(dir, "out.zip");
            // err is passed as the assertion message, so a failed zip shows why.
            Assert.True(fh.GenerateZipFile(src, zipPath, password, out err), err);
            using (var zip = ZipFile.Read(zipPath))
            {
                // Entry names are relative to the source folder and use forward slashes, so the
                // file in the subfolder is keyed "sub/b.txt".
                ZipEntry entry = zip["sub/b.txt"];
                // A null password must give unencrypted entries, and any other password encrypted
                // ones.
                Assert.Equal(password != null, entry.UsesEncryption);
                var ms = new MemoryStream();
                entry.ExtractWithPassword(ms, password);
                Assert.Equal("beta", System.Text.Encoding.ASCII.GetString(ms.ToArray()));
                // A file at the top of the source folder is stored with no folder prefix.
                Assert.NotNull(zip["a.txt"]);
            }
        }

        [Fact]
        public void GenerateZipFileFromAMissingFolderFailsWithAMessage()
        {
            // A missing source folder fails with the method's name in err.
            Assert.False(fh.GenerateZipFile(Path.Combine(dir, "missing"), Path.Combine(dir, "o.zip"), null, out err));
            Assert.Contains("GenerateZipFile(", err);
        }
    }
}
