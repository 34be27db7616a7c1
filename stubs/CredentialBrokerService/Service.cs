// Stand-in for the CredentialBroker Service, a separate server that this project does not have.
// It answers the client's two requests from a JSON store file:
// dotnet run --project stubs/CredentialBrokerService -- PORT STOREFILE
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AutoMate.Constructs.v11.Constructs.CredentialsConnections;
using Newtonsoft.Json;

namespace CredentialBrokerService
{
    /// <summary>
    /// The store file: what requests are checked with, and the credentials.
    /// </summary>
    public class Store
    {
        public string ApiKey { get; set; }
        public string Passphrase { get; set; }
        public List<Credential> Credentials { get; set; }
    }

    /// <summary>
    /// A stored password and the users who may access its key.
    /// </summary>
    public class Credential
    {
        public string Key { get; set; }
        public string Password { get; set; }
        public List<string> Users { get; set; }
    }

    /// <summary>
    /// Answers GET /CredentialBroker/Credentials/{key}/GetPassword and /{user}/GetAllKeys on 127.0.0.1.
    /// </summary>
    public class Service : IDisposable
    {
        private readonly Store m_Store;
        private readonly HttpListener m_Listener = new HttpListener();

        public Service(int port, string storeFile)
        {
            m_Store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(storeFile));
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/CredentialBroker/Credentials/");
            m_Listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            new Service(int.Parse(args[0]), args[1]);
            Console.WriteLine("CredentialBroker stand-in listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose() => m_Listener.Close();

        /// <summary>
        /// Decrypts a token of StringManager.EncryptAES256Salted: "Salted__", the salt, the cipher text.
        /// </summary>
        public static string DecryptAES256Salted(string token, string passphrase)
        {
            var data = Convert.FromBase64String(token);
            var password = Encoding.UTF8.GetBytes(passphrase);
            var keyAndIv = new byte[0];
            for (var block = new byte[0]; keyAndIv.Length < 48; keyAndIv = keyAndIv.Concat(block).ToArray())
            {
                block = MD5.HashData(block.Concat(password).Concat(data[8..16]).ToArray());
            }
            using var aes = Aes.Create();
            aes.Key = keyAndIv[..32];
            return Encoding.UTF8.GetString(aes.DecryptCbc(data[16..], keyAndIv[32..48]));
        }

        private async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                var context = await m_Listener.GetContextAsync();
                var body = Encoding.UTF8.GetBytes(Answer(context.Request));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private string Answer(HttpListenerRequest request)
        {
            var parts = request.Url.AbsolutePath.Split('/');
            var name = Uri.UnescapeDataString(parts[3]);
            if (!IsAuthorized(request.Headers["Authorization"]))
            {
                return Error("The request is not authorized.");
            }
            if (parts.Length == 5 && parts[4] == "GetPassword")
            {
                var credential = m_Store.Credentials.FirstOrDefault(c => c.Key == name);
                return credential == null
                    ? Error("No credential is stored for the key '" + name + "'.")
                    : JsonConvert.SerializeObject(new Response<string> { Data = credential.Password });
            }
            if (parts.Length == 5 && parts[4] == "GetAllKeys")
            {
                var keys = m_Store.Credentials.Where(c => c.Users.Contains(name)).Select(c => c.Key).ToList();
                return JsonConvert.SerializeObject(new Response<KeyInfo> { Data = new KeyInfo { Keys = keys } });
            }
            return Error("Unknown request: " + request.Url.AbsolutePath);
        }

        private bool IsAuthorized(string header)
        {
            try
            {
                return header.StartsWith("Bearer ") && DecryptAES256Salted(header.Substring(7), m_Store.Passphrase).StartsWith(m_Store.ApiKey);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Error(string info) =>
            JsonConvert.SerializeObject(new Response<string> { Result = CredentialRequestStatus.Error, Info = info });
    }
}
