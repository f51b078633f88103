using System.IO;
using System.Net;
using MediaSuite.Core;

namespace MediaSuite.Internet
{
    /// <summary>
    /// Uploads a file by FTP into a folder that it creates
    /// </summary>
    public class FTPUploadProgressItem : ProgressItem
    {
        #region Properties
        /// <summary>
        /// Gets or sets the FTP user name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the FTP password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the FTP server, with its port when it isn't 21
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the path of the file to upload
        /// </summary>
        public string InputPath { get; set; }

        /// <summary>
        /// Gets or sets the server folder under which CreatePath is created
        /// </summary>
        public string BasePath { get; set; }

        /// <summary>
        /// Gets or sets the folder to create under BasePath for the file
        /// </summary>
        public string CreatePath { get; set; }

        /// <summary>
        /// Gets or sets the uploaded file's name; empty for the input's own name
        /// </summary>
        public string OutputFileNameOverride { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates the folder and uploads the file into it
        /// </summary>
        protected override void Process()
        {
            FileInfo input = new FileInfo(InputPath);
            TotalBytes = input.Length;

            string folder = "ftp://" + HostName + "/" + (BasePath + "/" + CreatePath).Trim('/');
            CreateRequest(folder, WebRequestMethods.Ftp.MakeDirectory).GetResponse().Close();

            string name = string.IsNullOrEmpty(OutputFileNameOverride) ? input.Name : OutputFileNameOverride;
            FtpWebRequest upload = CreateRequest(folder + "/" + name, WebRequestMethods.Ftp.UploadFile);
            upload.ContentLength = input.Length;

            using (FileStream source = input.OpenRead())
            using (Stream target = upload.GetRequestStream())
            {
                byte[] buffer = new byte[16384];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (IsStopped)
                    {
                        upload.Abort();
                        return;
                    }

                    target.Write(buffer, 0, read);
                    CompletedBytes += read;
                }
            }

            upload.GetResponse().Close();
        }

        private FtpWebRequest CreateRequest(string uri, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Credentials = new NetworkCredential(UserName, Password);
            return request;
        }
        #endregion
    }
}
