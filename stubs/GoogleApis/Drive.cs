// Stand-in for the Google APIs client's Drive v2 service (Google.Apis.Drive.v2, Google.Apis.Util): a
// plain stand-in for Google Drive, which keeps each uploaded file in a folder on this machine.
using System;
using System.IO;
using System.Reflection;
using Google.Apis.Authentication;
using Google.Apis.Util;

namespace Google.Apis.Drive.v2
{
    public class DriveService
    {
        public DriveService(IAuthenticator authenticator)
        {
            Files = new FilesResource(authenticator);
        }

        public enum Scopes
        {
            [StringValue("https://www.googleapis.com/auth/drive.file")]
            DriveFile
        }

        public FilesResource Files { get; }
    }

    public class FilesResource
    {
        internal FilesResource(IAuthenticator authenticator)
        {
            this.authenticator = authenticator;
        }

        public InsertMediaUpload Insert(Data.File body, Stream stream, string contentType)
        {
            return new InsertMediaUpload(authenticator, body, stream, contentType);
        }

        public class InsertMediaUpload
        {
            internal InsertMediaUpload(IAuthenticator authenticator, Data.File body, Stream stream, string contentType)
            {
                this.authenticator = authenticator;
                this.body = body;
                this.stream = stream;
                this.contentType = contentType;
            }

            /// <summary>
            /// Drive would turn the file into its own format; the stand-in keeps it as it is.
            /// </summary>
            public bool? Convert { get; set; }

            public Data.File ResponseBody { get; private set; }

            /// <summary>
            /// Authorizes, then keeps the stream under the file's Title, with the content type's
            /// subtype as its extension ("text/csv" gives ".csv").
            /// </summary>
            public void Upload()
            {
                authenticator.Authorize();
                Directory.CreateDirectory(StandIn.Folder);
                string path = Path.Combine(StandIn.Folder, body.Title + "." + contentType.Substring(contentType.IndexOf('/') + 1));
                using (var file = System.IO.File.Create(path))
                {
                    stream.CopyTo(file);
                }
                ResponseBody = new Data.File { Title = body.Title, Description = body.Description, MimeType = body.MimeType, AlternateLink = new Uri(path).AbsoluteUri };
            }

            private IAuthenticator authenticator;

            private Data.File body;

            private Stream stream;

            private string contentType;
        }

        private IAuthenticator authenticator;
    }
}

namespace Google.Apis.Drive.v2.Data
{
    public class File
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string MimeType { get; set; }

        /// <summary>
        /// A link that opens the file.
        /// </summary>
        public string AlternateLink { get; set; }
    }
}

namespace Google.Apis.Util
{
    /// <summary>
    /// The string that an enum member stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public static class Utilities
    {
        public static string GetStringValue(this Enum value)
        {
            return value.GetType().GetField(value.ToString()).GetCustomAttribute<StringValueAttribute>().Text;
        }
    }
}
