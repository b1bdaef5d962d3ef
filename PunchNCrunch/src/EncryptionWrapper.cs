/*
 * Wraps another file system and sends files ending in .pr, in any letter case, to an encrypted
 * twin with .enc appended. Only Open and Exists do this. Open passes the .enc file to
 * GameData.OpenEncrypted and Exists checks for it, so a request for data/sounds.pr reads
 * data/sounds.pr.enc. Every other member hands its arguments straight to the wrapped file system,
 * including Create and Dispose, so disposing the wrapper disposes the parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Purple.IO;

namespace PunchNCrunch
{
    public class EncryptionWrapper : IFileSystem
    {

        private IFileSystem parent;

        public bool ReadOnly
        {
            get { return parent.ReadOnly; }
        }

        public EncryptionWrapper(IFileSystem parent)
        {
            this.parent=parent;
        }

        private bool ShouldEncrypt(string fileName)
        {
            return fileName.ToLower().EndsWith(".pr");
        }        

        public Stream Open(string fileName)
        {
            // The match ignores case, so DATA.PR and data.pr both take the encrypted route. Any
            // other name opens from the parent unchanged.
            if (fileName.ToLower().EndsWith(".pr"))
            {
                return GameData.OpenEncrypted(parent,fileName + ".enc");
            }
            return parent.Open(fileName);
        }

        public Stream Create(string fileName)
        {
            return parent.Create(fileName);
        }

        public void CreateDirectory(string directory)
        {
            parent.CreateDirectory(directory);
        }

        public bool Exists(string fileName)
        {
            // Keeps Exists in line with Open: a .pr name counts as present only if its .enc twin
            // is.
            if (fileName.ToLower().EndsWith(".pr"))
            {
                return parent.Exists(fileName + ".enc");
            }
            return parent.Exists(fileName);
        }

        public FileProperties GetProperties(string path)
        {
            return parent.GetProperties(path);
        }

        public bool ExistsDirectory(string directory)
        {
            return parent.ExistsDirectory(directory);
        }

        public string GetFullPath(string fileName)
        {
            return parent.GetFullPath(fileName);
        }

        public string[] GetFiles(string path)
        {
            return parent.GetFiles(path);
        }

        public string[] GetFiles(string path, string pattern)
        {
            return parent.GetFiles(path,pattern);
        }

        public string[] GetDirectories(string path)
        {
            return parent.GetDirectories(path);
        }

        public string[] GetDirectories(string path, string pattern)
        {
            return parent.GetDirectories(path,pattern);
        }

        public void RemoveDirectory(string path, bool force)
        {
            parent.RemoveDirectory(path,force);
        }

        public void Remove(string fileName)
        {
            parent.Remove(fileName);
        }

        public void Copy(string from, string to, bool overwrite)
        {
            parent.Copy(from,to,overwrite);
        }

        public void Dispose()
        {
            parent.Dispose();
        }
    }
}
