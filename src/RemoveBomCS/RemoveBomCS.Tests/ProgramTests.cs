/*
 * These tests run the built program in a child dotnet process against a fresh temp folder, then
 * check file bytes, printed text and the exit code. Files go through Latin-1 so each char is
 * exactly one byte, letting a test set and check the BOM exactly. Each test deletes its folder
 * only after every assert has passed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace RemoveBom.Tests
{
    public class ProgramTests
    {
        // EF BB BF as Latin-1 chars, so that files are written and read byte for byte
        const string Bom = "\u00EF\u00BB\u00BF";

        /// <summary>
        /// Latin-1 writes no preamble and maps each char up to U+00FF to a single byte.
        /// </summary>
        static void Write(string path, string bytes) => File.WriteAllText(path, bytes, Encoding.Latin1);

        /// <summary>
        /// Reading raw bytes keeps a leading BOM, which text reading could detect and drop.
        /// </summary>
        static string Read(string path) => Encoding.Latin1.GetString(File.ReadAllBytes(path));

        // Runs the built program as a user does: dotnet RemoveBomCS.dll <folder> <patterns>
        static (int code, string output) Run(string dir, string patterns)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            // The program's DLL is expected in the test assembly's own output folder.
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "RemoveBomCS.dll"));
            info.ArgumentList.Add(dir);
            info.ArgumentList.Add(patterns);
            using Process process = Process.Start(info);
            // Stdout is drained before WaitForExit so the child cannot stall on a full pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        [Fact]
        public void StripsBomFromMatchedFilesInAllSubfoldersAndLeavesTheRest()
        {
            string dir = Directory.CreateTempSubdirectory("RemoveBomCS").FullName;
            // The file in sub checks that the search goes into subfolders.
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            Write(Path.Combine(dir, "a.lua"), Bom + "print(1)");
            Write(Path.Combine(dir, "sub", "b.txt"), Bom + "text");
            Write(Path.Combine(dir, "plain.lua"), "no bom");
            // Only two of the three BOM bytes, so this partial prefix must stay unchanged.
            Write(Path.Combine(dir, "short.lua"), Bom.Substring(0, 2));
            // The .md file matches neither pattern and must keep its BOM.
            Write(Path.Combine(dir, "other.md"), Bom + "kept");

            (int code, string output) = Run(dir, "*.lua,*.txt");

            Assert.Equal("print(1)", Read(Path.Combine(dir, "a.lua")));
            Assert.Equal("text", Read(Path.Combine(dir, "sub", "b.txt")));
            Assert.Equal("no bom", Read(Path.Combine(dir, "plain.lua")));
            Assert.Equal(Bom.Substring(0, 2), Read(Path.Combine(dir, "short.lua")));
            Assert.Equal(Bom + "kept", Read(Path.Combine(dir, "other.md")));
            Assert.Contains("全部处理成功..", output);
            Assert.Equal(0, code);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ReportsFileThatCannotBeOpenedAndWhenNoFileMatches()
        {
            string dir = Directory.CreateTempSubdirectory("RemoveBomCS").FullName;
            string locked = Path.Combine(dir, "locked.lua");
            Write(Path.Combine(dir, "a.lua"), Bom + "x");
            Write(locked, Bom + "y");

            (int code, string output) = (0, "");
            // a.lua matches both patterns and counts once; locked.lua is held open so it cannot be read
            using (new FileStream(locked, FileMode.Open, FileAccess.Read, FileShare.None))
                (code, output) = Run(dir, "*.lua,a.*");
            Assert.Equal("x", Read(Path.Combine(dir, "a.lua")));
            Assert.Equal(Bom + "y", Read(locked));
            Assert.Contains("输入:2个文件", output);
            Assert.Contains("成功去除BOM文件:1个", output);
            Assert.Contains("去除BOM失败：" + locked, output);
            // Exit code 255 is expected when any file fails.
            Assert.Equal(255, code);

            (code, output) = Run(dir, "*.txt");
            Assert.Contains("没有处理任何文件！", output);
            Assert.Equal(0, code);
            Directory.Delete(dir, true);
        }
    }
}
