using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using Cysaren.Enumerators;
using Independentsoft.Exchange;
using Xunit;

// PagingHelper keeps its page sizes for the whole process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExchangeEnumerator.Tests
{
    /// <summary>
    /// Mailbox tree of the stand-in Exchange server in a temp folder, removed after the test
    /// </summary>
    internal sealed class MailStore : IDisposable
    {
        /// <summary>
        /// A plain mail
        /// </summary>
        public const string Mail = "Subject: Hello\r\n\r\nHello\r\n";

        /// <summary>
        /// A mail from Alice with one attachment of 10 bytes
        /// </summary>
        public const string MailWithAttachment =
            "From: Alice Smith <alice@contoso.com>\r\nTo: bob@contoso.com\r\nSubject: Report\r\nMIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b\"\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nHello\r\n" +
            "--b\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=\"data.bin\"\r\n" +
            "Content-Transfer-Encoding: base64\r\n\r\nAAECAwQFBgcICQ==\r\n--b--\r\n";

        public MailStore()
        {
            this.Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mailstore-" + Guid.NewGuid())).FullName;
        }

        public string Root { get; private set; }

        public string Url
        {
            get { return new Uri(this.Root).AbsoluteUri; }
        }

        /// <summary>
        /// Adds a folder, or a file when content is given
        /// </summary>
        public string Add(string pPath, string pContent = null)
        {
            string path = Path.Combine(this.Root, pPath);
            if (pContent == null)
            {
                Directory.CreateDirectory(path);
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, pContent);
            }

            return path;
        }

        public Service Service(string pUsername = "alice@contoso.com")
        {
            return new Service(this.Url, new NetworkCredential(pUsername, "secret"));
        }

        public void Dispose()
        {
            Directory.Delete(this.Root, true);
        }

        /// <summary>
        /// Object names of all entries left in an enumerator
        /// </summary>
        public static List<string> Names(IHierarchicalEnumerator pEnumerator)
        {
            var names = new List<string>();
            while (pEnumerator.Next())
            {
                names.Add(pEnumerator.GetObjectName());
            }

            return names;
        }
    }

    /// <summary>
    /// The directory of the Active Directory stand-in for all tests. AdLib and ADLib keep their
    /// domain lists for the process, so every test that reaches the directory sets it first.
    /// </summary>
    internal static class TestDirectory
    {
        public static void Use()
        {
            Environment.SetEnvironmentVariable("DIRECTORY_LDIF", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "directory.ldif"));
        }
    }

    /// <summary>
    /// The host's side of the size accounting
    /// </summary>
    internal sealed class SizeData : ISizeData
    {
        public long Size, Allocated, Wasted;
        public int Files, Folders, HardLinks, CdromClusters;
        public CompressionState Compression;

        public void SetSize(long pValue) { this.Size = pValue; }
        public long GetSize() { return this.Size; }
        public void SetAllocated(long pValue) { this.Allocated = pValue; }
        public long GetAllocated() { return this.Allocated; }
        public void SetFiles(int pValue) { this.Files = pValue; }
        public int GetFiles() { return this.Files; }
        public int GetFolders() { return this.Folders; }
        public void SetFolders(int pValue) { this.Folders = pValue; }
        public CompressionState GetCompression() { return this.Compression; }
        public int GetNumberOfHardLinks() { return this.HardLinks; }
        public long GetWasted() { return this.Wasted; }
        public void SetCompression(CompressionState pValue) { this.Compression = pValue; }
        public void SetNumberOfHardLinks(int pValue) { this.HardLinks = pValue; }
        public void SetWasted(long pValue) { this.Wasted = pValue; }
        public void Reset() { }
        public void ResetToValue(int pResetValue) { }
        public void SetCdromClusters(int pValue) { this.CdromClusters = pValue; }
    }
}
