using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace RemoveBom.Tests
{
    public class ProgramTests
    {
        static readonly byte[] Bom = { 0xEF, 0xBB, 0xBF };

        static byte[] WithBom(string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            byte[] bytes = new byte[Bom.Length + body.Length];
            Bom.CopyTo(bytes, 0);
            body.CopyTo(bytes, Bom.Length);
            return bytes;
        }

        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "RemoveBomCS-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Runs the built program as a user does: dotnet RemoveBomCS.dll <folder> <patterns>
        static (int code, string output) Run(string dir, string patterns)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "RemoveBomCS.dll"));
            info.ArgumentList.Add(dir);
            info.ArgumentList.Add(patterns);
            using Process process = Process.Start(info);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        [Fact]
        public void StripsBomFromMatchedFilesInAllSubfoldersAndReportsTheRest()
        {
            string dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllBytes(Path.Combine(dir, "a.lua"), WithBom("print(1)"));
            File.WriteAllBytes(Path.Combine(dir, "sub", "b.txt"), WithBom("text"));
            File.WriteAllText(Path.Combine(dir, "plain.lua"), "no bom");
            File.WriteAllBytes(Path.Combine(dir, "short.lua"), new byte[] { 0xEF, 0xBB });
            File.WriteAllBytes(Path.Combine(dir, "other.md"), WithBom("kept"));

            // a.lua matches both "*.lua" and "a.*": it counts once, so 4 files are input
            (int code, string output) = Run(dir, "*.lua,*.txt,a.*");

            Assert.Equal("print(1)", File.ReadAllText(Path.Combine(dir, "a.lua"), Encoding.Latin1));
            Assert.Equal("text", File.ReadAllText(Path.Combine(dir, "sub", "b.txt"), Encoding.Latin1));
            Assert.Equal("no bom", File.ReadAllText(Path.Combine(dir, "plain.lua")));
            Assert.Equal(new byte[] { 0xEF, 0xBB }, File.ReadAllBytes(Path.Combine(dir, "short.lua")));
            Assert.Equal(WithBom("kept"), File.ReadAllBytes(Path.Combine(dir, "other.md")));
            Assert.Contains("输入:4个文件", output);
            Assert.Contains("成功去除BOM文件:2个", output);
            Assert.DoesNotContain("去除BOM失败", output);
            Assert.Equal(255, code);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ReportsSuccessWhenEveryFileHadBomAndWhenNoFileMatches()
        {
            string dir = NewFolder();
            File.WriteAllBytes(Path.Combine(dir, "a.lua"), WithBom("x"));

            (int code, string output) = Run(dir, "*.lua");
            Assert.Equal(new byte[] { (byte)'x' }, File.ReadAllBytes(Path.Combine(dir, "a.lua")));
            Assert.Contains("全部处理成功..", output);
            Assert.Equal(0, code);

            (code, output) = Run(dir, "*.txt");
            Assert.Contains("没有处理任何文件！", output);
            Assert.Equal(0, code);
            Directory.Delete(dir, true);
        }
    }
}
