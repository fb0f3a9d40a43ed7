// Part of the stand-in service: S3. Two buckets held in memory, reached path-style (/bucket/key) by
// the client's AWSSDK.S3, with the keys the identity pool issued; an identity reaches only the keys
// under its own id. PUT bodies sent aws-chunked are decoded; multipart uploads are joined.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace LanteRex.MobileService
{
    /// <summary>
    /// Keeps all objects in one concurrent dictionary keyed by bucket/key, which the HTTP handler
    /// and the service's own Put, Get, Delete and First calls share.
    /// </summary>
    public class ObjectStore
    {
        public const string DownloadsBucket = "lanterex-mobile-cabinet-service-downloads-eu-west-2";
        public const string UploadsBucket = "lanterex-mobile-cabinet-service-uploads-eu-west-2";
        private static readonly XNamespace S3 = "http://s3.amazonaws.com/doc/2006-03-01/";

        public class StoredObject
        {
            public byte[] Content { get; set; }
            public Dictionary<string, string> Tags { get; set; }
        }

        private class MultipartUpload
        {
            public string Path;
            public Dictionary<string, string> Tags;
            public readonly ConcurrentDictionary<int, byte[]> Parts = new ConcurrentDictionary<int, byte[]>();
        }

        private readonly ConcurrentDictionary<string, StoredObject> _objects = new ConcurrentDictionary<string, StoredObject>();
        private readonly ConcurrentDictionary<string, MultipartUpload> _multipart = new ConcurrentDictionary<string, MultipartUpload>();
        private readonly SignIn _signIn;

        public ObjectStore(SignIn signIn) => _signIn = signIn;

        public void Put(string bucket, string key, byte[] content, Dictionary<string, string> tags) =>
            _objects[$"{bucket}/{key}"] = new StoredObject { Content = content, Tags = tags ?? new Dictionary<string, string>() };

        public StoredObject Get(string bucket, string key) => _objects.TryGetValue($"{bucket}/{key}", out var o) ? o : null;

        public void Delete(string bucket, string key) => _objects.TryRemove($"{bucket}/{key}", out _);

        /// <summary>The first object whose key starts with the prefix, with its key.</summary>
        public (string Key, StoredObject Object) First(string bucket, string prefix)
        {
            var entry = _objects.FirstOrDefault(o => o.Key.StartsWith($"{bucket}/{prefix}", StringComparison.Ordinal));
            return entry.Key == null ? (null, null) : (entry.Key.Substring(bucket.Length + 1), entry.Value);
        }

        public async Task Handle(HttpContext context, string bucket, string key)
        {
            var request = context.Request;
            var response = context.Response;
            // Only the access key id and session token are looked up and the SigV4 signature is
            // never checked, unlike S3, which answers SignatureDoesNotMatch.
            var accessKey = Regex.Match(request.Headers.Authorization.ToString(), "Credential=([^/]+)/").Groups[1].Value;
            var identity = _signIn.IdentityOfKey(accessKey, request.Headers["x-amz-security-token"]);
            if (identity == null)
            {
                await Error(response, 403, "InvalidAccessKeyId", "The AWS access key Id you provided does not exist in our records.");
                return;
            }
            if (bucket != DownloadsBucket && bucket != UploadsBucket)
            {
                await Error(response, 404, "NoSuchBucket", "The specified bucket does not exist.");
                return;
            }
            if (!key.StartsWith(identity + "/", StringComparison.Ordinal))
            {
                await Error(response, 403, "AccessDenied", "Access Denied");
                return;
            }

            var path = $"{bucket}/{key}";
            string uploadId = request.Query["uploadId"];
            MultipartUpload upload = null;
            if (uploadId != null && !_multipart.TryGetValue(uploadId, out upload))
            {
                await Error(response, 404, "NoSuchUpload", "The specified upload does not exist.");
                return;
            }

            switch (request.Method)
            {
                case "GET":
                    if (!_objects.TryGetValue(path, out var found))
                    {
                        await Error(response, 404, "NoSuchKey", "The specified key does not exist.");
                        return;
                    }
                    // Every object comes back as octet-stream in full, ignoring Range, unlike S3,
                    // which returns the stored Content-Type and answers Range with 206.
                    response.ContentType = "application/octet-stream";
                    response.ContentLength = found.Content.Length;
                    response.Headers.ETag = ETag(found.Content);
                    await response.Body.WriteAsync(found.Content);
                    return;
                case "DELETE":
                    if (upload != null) _multipart.TryRemove(uploadId, out _);
                    else _objects.TryRemove(path, out _);
                    response.StatusCode = 204;
                    return;
                case "PUT":
                    var body = await ReadBody(request);
                    if (upload != null) upload.Parts[int.Parse(request.Query["partNumber"])] = body;
                    else _objects[path] = new StoredObject { Content = body, Tags = Tags(request) };
                    response.Headers.ETag = ETag(body);
                    return;
                case "POST" when request.Query.ContainsKey("uploads"):
                    var id = Guid.NewGuid().ToString("N");
                    _multipart[id] = new MultipartUpload { Path = path, Tags = Tags(request) };
                    await Xml(response, new XElement(S3 + "InitiateMultipartUploadResult",
                        new XElement(S3 + "Bucket", bucket), new XElement(S3 + "Key", key), new XElement(S3 + "UploadId", id)));
                    return;
                case "POST" when upload != null && upload.Path == path:
                    // Joins every uploaded part in part-number order and ignores the part list in
                    // the request body. The ETag is a plain MD5 of the whole object, unlike S3,
                    // which hashes the part digests and adds a -count suffix.
                    var content = upload.Parts.OrderBy(p => p.Key).SelectMany(p => p.Value).ToArray();
                    _objects[path] = new StoredObject { Content = content, Tags = upload.Tags };
                    _multipart.TryRemove(uploadId, out _);
                    await Xml(response, new XElement(S3 + "CompleteMultipartUploadResult",
                        new XElement(S3 + "Bucket", bucket), new XElement(S3 + "Key", key), new XElement(S3 + "ETag", ETag(content))));
                    return;
                default:
                    await Error(response, 405, "MethodNotAllowed", "The specified method is not allowed against this resource.");
                    return;
            }
        }

        /// <summary>The body, with aws-chunked framing ("size[;chunk-signature=...]", data, then trailers) removed.</summary>
        private static async Task<byte[]> ReadBody(HttpRequest request)
        {
            var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            var data = buffer.ToArray();
            if (!request.Headers.ContentEncoding.ToString().Contains("aws-chunked") &&
                !request.Headers["x-amz-content-sha256"].ToString().StartsWith("STREAMING-")) return data;

            var decoded = new MemoryStream();
            for (var at = 0; ;)
            {
                var end = at + data.AsSpan(at).IndexOf("\r\n"u8);
                var size = Convert.ToInt32(Encoding.ASCII.GetString(data, at, end - at).Split(';')[0].Trim(), 16);
                if (size == 0) return decoded.ToArray();
                decoded.Write(data, end + 2, size);
                at = end + 2 + size + 2;
            }
        }

        private static Dictionary<string, string> Tags(HttpRequest request) =>
            QueryHelpers.ParseQuery(request.Headers["x-amz-tagging"].ToString()).ToDictionary(t => t.Key, t => t.Value.ToString());

        private static string ETag(byte[] content) => $"\"{Convert.ToHexString(MD5.HashData(content)).ToLowerInvariant()}\"";

        private static Task Xml(HttpResponse response, XElement body)
        {
            response.ContentType = "application/xml";
            return response.WriteAsync(new XDocument(body).ToString());
        }

        private static Task Error(HttpResponse response, int status, string code, string message)
        {
            response.StatusCode = status;
            return Xml(response, new XElement("Error", new XElement("Code", code), new XElement("Message", message)));
        }
    }
}
