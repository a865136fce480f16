/*
 * Strips a leading UTF-8 byte order mark from every file under a directory tree that matches any
 * of a comma-separated list of search patterns. Main gathers the matching paths, then calls
 * RemoveBom on each one, which rewrites a file in place only when its first three bytes are the
 * mark. Main tallies the return codes and sets the exit code to 0 when nothing failed, and to -1
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace RemoveBom
{
    class Program
    {
        /// <param name="filename">指定的文件</param>
        /// <returns>-1：失败，1：成功去除，0：无BOM头</returns>
        public static int RemoveBom(string filename)
        {
            FileStream fileStream;
            try
            {
                fileStream = File.OpenRead(filename);
            }
            catch (Exception e)
            {
                Console.Write("去BOM头异常:" + e);
                return -1;
            }

            // A file shorter than three bytes cannot hold the mark, so it is reported as having
            // none.
            if (fileStream.Length < 3)
            {
                fileStream.Close();
                return 0;
            }
            byte[] fileHead = new byte[3];
            fileStream.Read(fileHead, 0, 3);

            // EF BB BF is the UTF-8 byte order mark, and after the read above the stream position
            // sits right behind it.
            if (fileHead[0] == 0xEF && fileHead[1] == 0xBB && fileHead[2] == 0xBF)
            {
                // For a 10-byte file with the mark, 7 bytes are read and written back. The stream
                // is closed before the rewrite so the file can be overwritten.
                long leaveLength = fileStream.Length - 3;
                byte[] realBytes = new byte[leaveLength];
                fileStream.Read(realBytes, 0, (int)leaveLength);
                fileStream.Close();
                try
                {
                    FileInfo fileInfo = new FileInfo(filename);
                    // Resetting the attributes to Normal clears a read-only flag that would
                    // otherwise make the write fail.
                    fileInfo.Attributes = FileAttributes.Normal;
                    File.WriteAllBytes(filename, realBytes);
                }
                catch (Exception e)
                {
                    Console.Write("去BOM头异常:" + e);
                    fileStream.Close();
                    return -1;
                }
                return 1;
            }
            fileStream.Close();
            return 0;
        }

         //-1:表示失败 0：表示成功
        static int Main(string[] args)
        {
            if(args.Length != 2)
            {
                Console.WriteLine("用法:工作目录 后缀,后缀,后缀(比如*.*或者*.lua)");
                Console.ReadKey();
                return -1;
            }

            Console.WriteLine(args[0] , args[1]);

            // The set keeps a file matched by two patterns, such as *.* and *.lua, from being
            // processed twice.
            HashSet<string> matchedFiles = new HashSet<string>();
            string[] extensions = args[1].Split(',');

            for (int i = 0; i < extensions.Length; i++)
            {
                string[] files = Directory.GetFiles(args[0], extensions[i], SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    matchedFiles.Add(file);
                }
            }

            if(matchedFiles.Count == 0)
            {
                Console.WriteLine("没有处理任何文件！");
                return 0;
            }

            List<string> failList = new List<string>();
            uint successCount = 0;
            foreach (string file in matchedFiles)
            {
                int ret = RemoveBom(file);
                if(ret == 1)
                {
                    successCount++;
                }
                else if(ret < 0)
                {
                    failList.Add(file);
                }
                
            }
            // Files without a mark return 0 and count neither as a success nor as a failure.
            if(failList.Count == 0)
            {
                Console.WriteLine("全部处理成功..");
                return 0;
            }

            Console.WriteLine("输入:" + matchedFiles.Count + "个文件");
            Console.WriteLine("成功去除BOM文件:" + successCount + "个");
            for (int i = 0; i < failList.Count; i++)
            {
                Console.WriteLine("去除BOM失败：" + failList[i]);
            }

            return -1;
        }
    }
}
