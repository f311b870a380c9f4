using Exceptionless;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

#nullable enable annotations
    
namespace Zenlavik.WPF {

    public static class HTTPComm {

        public static Uri GetUri(string url) {
            if(!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)) {
                Uri.TryCreate($"http://{url}", UriKind.Absolute, out uri);
            }

            return uri;
        }

        public static void DownloadFile(Uri fileLocation, string fileName) {
            Uri uri = fileLocation;
            using(WebClient client = new WebClient()) {
                client.DownloadFile(uri, fileName);
            }
        }

        public static XElement? DownloadXML(Uri fileLocation) {
            Uri uri = fileLocation;

            // A file Uri returns null when the file is missing; http and https load the response
            // body; any other scheme throws NotImplementedException.
            switch(uri.Scheme) {
                case "file":
                    FileInfo location = new FileInfo(uri.LocalPath);
                    if(location.Exists) {
                        return XElement.Load(uri.LocalPath);
                    } else {
                        return null;
                    }

                case "http":
                case "https":
                    using(var response = ((HttpWebRequest)WebRequest.Create(fileLocation)).GetResponse()) {
                        return XElement.Load(response.GetResponseStream());
                    }
                default:
                    throw new NotImplementedException();
            }
        }

        public static async Task<XElement?> DownloadXMLAsync(Uri fileLocation) {
            try {
                // There is no scheme switch here. A Uri whose request is not an HttpWebRequest
                // fails the cast and, like network or parse errors, ends in the catch with a null
                // result.
                using(var response = await ((HttpWebRequest)WebRequest.Create(fileLocation)).GetResponseAsync()) {
                    return XElement.Load(response.GetResponseStream());
                }
            } catch(Exception ex) {
                ExceptionlessClient.Default.SubmitException(ex);
            }

            return null;
        }

        public static XElement? Post(Uri uri, string postdata) {
            try {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must be set before GetRequestStream. The body is written as form
                // data in ASCII, and the request stream is disposed before the response is read.
                request.ContentLength = postdata.Length;

                var data = Encoding.ASCII.GetBytes(postdata);

                using(var stream = request.GetRequestStream()) {
                    stream.Write(data, 0, data.Length);
                }

                using(var response = request.GetResponse()) {
                    return XElement.Load(response.GetResponseStream());
                }
            } catch(Exception ex) {
                ExceptionlessClient.Default.SubmitException(ex);
            }

            return null;
        }

        public static async Task<XElement?> PostAsync(Uri uri, string postdata) {
            try {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postdata.Length;

                var data = Encoding.ASCII.GetBytes(postdata);

                // Same sequence as Post, but awaits the request stream and the response; failures
                // are reported and yield null.
                using(var stream = await request.GetRequestStreamAsync()) {
                    stream.Write(data, 0, data.Length);
                }

                using(var response = await request.GetResponseAsync()) {
                    return XElement.Load(response.GetResponseStream());
                }
            } catch(Exception ex) {
                ExceptionlessClient.Default.SubmitException(ex);
            }

            return null;
        }

    }

}
