/*
 * Checks that files under a directory carry a valid RSA signature. VerifyFiles reads an RSA key as
 * XML text from a key file and collects every file matching the given patterns in all
 * subdirectories. It checks each file against a sibling file with the same name plus ".ocisign",
 * using SHA-256 signature verification. Files that are missing, have no signature file, fail
 * verification or throw are collected and logged together, and the result is true only when that
 * list is empty. The parameterless overload checks *.dll and *.xml files under the application
 * base directory with the key file ocisign.key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace NORSAVEX.Utility
{
    /// <summary>
    /// 提供檔案驗證服務
    /// </summary>
    public class FileValidator
    {
        /// <summary>
        /// One provider is shared by every VerifyFile call, and its key is reloaded from the XML
        /// text on each call.
        /// </summary>
        private readonly RSACryptoServiceProvider _rsaCrpProvider = new RSACryptoServiceProvider(2048);
        private static readonly FileValidator Instance = new FileValidator();

        public static FileValidator Current
        {
            get { return Instance; }
        }

        private FileValidator()
        {
        }
        /// <summary>
        /// 驗證指定目錄下的檔案
        /// </summary>
        public bool VerifyFiles()
        {
            string[] errorList;
            // The error list is discarded, so callers of this overload get only pass or fail.
            return VerifyFiles(AppDomain.CurrentDomain.BaseDirectory, "ocisign.key", new string[] { "*.dll", "*.xml" }, out errorList);
        }
        private string GetKey(string path)
        {
            try
            {
                using(var stream = File.OpenRead(path))
                {
                    var buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                    // The key file is read as UTF-8 text, which VerifyFile later passes to
                    // FromXmlString; any read error is logged and yields null.
                    return Encoding.UTF8.GetString(buffer);
                }
            }
            catch(Exception ex)
            {
                LoggerHost.Current.Logger.Error($"Fail to read key, path:{path}", ex);
            }
            return null;
        }
        public bool VerifyFiles(string rootPath, string keyFile, string[] pattern, out string[] errors)
        {
            var keyPath = Path.Combine(rootPath, keyFile);
            var privateKey = GetKey(keyPath);
            // A missing or empty key fails the whole check with errors set to null, not to an
            // empty array, so callers must handle null.
            if(string.IsNullOrEmpty(privateKey))
            {
                errors = null;
                return false;
            }
            else
            {
                var errorList = new System.Collections.Generic.List<string>();
                // The patterns are applied one after another, so a file matched by two patterns is
                // listed and verified twice, and a file matching none of them is not checked.
                var rawFiles = pattern.SelectMany(p=>Directory.GetFiles(rootPath, p, SearchOption.AllDirectories)).ToArray();
                foreach(var rawFilePath in rawFiles)
                {
                    if(!VerifyFile(privateKey, rawFilePath, rawFilePath + ".ocisign"))
                    {
                        errorList.Add(rawFilePath);
                    }
                }
                errors = errorList.ToArray();
                if(errors.Length != 0)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach(var fileName in errors)
                    {
                        builder.AppendLine(fileName);
                    }
                    LoggerHost.Current.Logger.Error("Fail to Verify these files,\ninvalid file list:" + builder.ToString());
                }
                // With three matched files and one bad signature, errors holds that one path and
                // the method returns false.
                return errors.Length == 0;
            }
        }
        private bool VerifyFile(string privateKey, string rawFilePath, string encryptedFilePath)
        {
            try
            {
                _rsaCrpProvider.FromXmlString(privateKey);
                if(!File.Exists(rawFilePath))
                {
                    LoggerHost.Current.Logger.Error("File is not exist, path:" + rawFilePath);
                    return false;
                }
                if(!File.Exists(encryptedFilePath))
                {

                    LoggerHost.Current.Logger.Error("Encrypted File is not exist, path:" + encryptedFilePath);
                    return false;
                }
                using(var fileStream = File.OpenRead(rawFilePath))
                {
                    var fileBuffer = new byte[fileStream.Length];
                    fileStream.Read(fileBuffer, 0, fileBuffer.Length);
                    using(var encryptedFileStrem = File.OpenRead(encryptedFilePath))
                    {
                        var encryptedBuffer = new byte[encryptedFileStrem.Length];
                        encryptedFileStrem.Read(encryptedBuffer, 0, encryptedBuffer.Length);
                        // The bytes of the signature file are checked as an RSA signature over the
                        // SHA-256 hash of the whole raw file; any exception, such as malformed key
                        // XML, is caught below and counts as a failed file.
                        return _rsaCrpProvider.VerifyData(fileBuffer, "SHA256", encryptedBuffer);
                    }
                }
            }
            catch(Exception ex)
            {
                LoggerHost.Current.Logger.Error("VerifyFile unknown exception", ex);
                return false;
            }
        }
    }
}
