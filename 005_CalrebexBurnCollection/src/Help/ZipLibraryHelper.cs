/*
 * Extracts and creates zip archives with SharpZipLib, optionally password-protected. UnZipFile
 * streams entries from the archive into a target folder. ZipDir reads each file of a folder tree
 * into memory and writes it as one entry with a precomputed CRC. Both return false for some
 * invalid inputs and rethrow archive or I/O errors.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace Calrebex.BurnCollection.Help
{
    /// <summary>
    /// 压缩帮助类SharpZipLib 库 Zip 解密
    /// </summary>
    public class ZipLibraryHelper
    {
        public bool UnZipFile(string zipFilePath, string unZipDir, string password = "")
        {
            // An empty archive path or a nonexistent file returns false without touching the disk.
            if (zipFilePath == string.Empty)
            {
                return false;
            }
            if (!File.Exists(zipFilePath))
            {
                return false;
            }
            if (unZipDir == string.Empty)
            {
                // Without a target folder, the archive name loses its extension, so C:\pkg\fw.zip
                // unzips into C:\pkg\fw\.
                unZipDir = zipFilePath.Replace(Path.GetFileName(zipFilePath), Path.GetFileNameWithoutExtension(zipFilePath));
            }
            // A trailing separator lets entry names be appended below by plain concatenation.
            if (!unZipDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                unZipDir += Path.DirectorySeparatorChar;
            }
            if (!Directory.Exists(unZipDir))
            {
                Directory.CreateDirectory(unZipDir);
            }
            string unZipFullDir = Path.GetFullPath(unZipDir);
            try
            {
                using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFilePath)))
                {
                    if (!string.IsNullOrEmpty(password))
                        s.Password = password;
                    ZipEntry theEntry;
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        string entryFullPath = Path.GetFullPath(unZipDir + theEntry.Name);
                        // Entries whose resolved path lands outside the target folder, such as
                        // names with .. segments, are skipped. The prefix check ignores case.
                        if (!entryFullPath.StartsWith(unZipFullDir, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        string directoryName = Path.GetDirectoryName(theEntry.Name);
                        string fileName = Path.GetFileName(theEntry.Name);
                        // Directories named in an entry are created before its file is written.
                        if (directoryName != null && directoryName.Length > 0)
                        {
                            Directory.CreateDirectory(unZipDir + directoryName);
                        }
                        if ((directoryName != null) && (!directoryName.EndsWith("\\")))
                        {
                            directoryName += "\\";
                        }
                        // An entry name ending in a separator has an empty file name and only
                        // creates a folder.
                        if (fileName != string.Empty)
                        {
                            using (FileStream streamWriter = File.Create(unZipDir + theEntry.Name))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    // Copies in 2048-byte chunks until Read returns 0 at the end
                                    // of the current entry.
                                    size = s.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }
            return true;
        }
        /// <summary>
        /// 压缩整个文件夹的文件压缩 SharpZipLib 库;C#支持压缩带密码功能, 压缩后的在zip里会有加密标记   
        /// </summary>
        /// <param name="dirPath">待压缩的文件夹，绝对路径. 如(@"c:\test");</param>
        /// <param name="zipFileName">压缩后生成的zip文件，绝对路径. 如(@"c:\test.zip");</param>
        /// <param name="passWord">密码可以为空，不需要密码的文件 </param>
        /// <returns>压缩成功返回为真，失败返回为假</returns>
        public bool ZipDir(string dirPath, string zipFileName, string passWord)
        {
            // Forces exactly one trailing backslash, so Replace below turns full paths into
            // relative entry names; for example, C:\test\sub\a.txt becomes sub\a.txt.
            dirPath =dirPath.TrimEnd('\\')+"\\";
            string[] filenames = Directory.GetFiles(dirPath,"*.*",System.IO.SearchOption.AllDirectories);

            // A folder tree with no files at any level returns false, and no archive is created.
            if (filenames==null || filenames.Length==0)
            {
                //文件为空
                return false;
            }

            try
            {
                Crc32 crc = new Crc32();
                ZipOutputStream s = new ZipOutputStream(File.Create(zipFileName));
                if (!string.IsNullOrEmpty(passWord))
                    s.Password = passWord; 
                // Compression level 6 on SharpZipLib's 0 to 9 scale.
                s.SetLevel(6);               

                foreach (string file in filenames)                //打开压缩文件
                {
       
                    FileStream fs = File.OpenRead(file);

                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    ZipEntry entry = new ZipEntry(file.Replace(dirPath, ""));
 
                    entry.DateTime = DateTime.Now;
                    entry.Size = fs.Length;
                    fs.Close();

                    crc.Reset();
                    // The CRC and size are set on the entry before PutNextEntry, computed from the
                    // whole file buffer.
                    crc.Update(buffer);

                    entry.Crc = crc.Value;
                    s.PutNextEntry(entry);

                    s.Write(buffer, 0, buffer.Length);

                }
                // Finish writes the archive's central directory, and Close then releases the
                // output file.
                s.Finish();
                s.Close();
              }
              catch(Exception ex)
              {
                  throw ex;
              }
            return true;
        }
    }
}
