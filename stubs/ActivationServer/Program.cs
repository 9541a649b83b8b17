// 販売元のライセンスサーバ（認証サーバ）の代役です。本物ではありません。
// 127.0.0.1 の与えられたポート（0 なら空いているポート）で待ち受け、受け取った要求行を出力して、いつも HTTP 403 で拒否します。
// パーツの要求は、プロキシ設定 HTTP_PROXY=http://127.0.0.1:ポート を通ってここへ届きます。
namespace ActivationServer
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>認証要求を拒否するサーバです。</summary>
    public static class Program
    {
        /// <summary>待ち受けを始めます。</summary>
        /// <param name="args">ポート番号</param>
        public static void Main(string[] args)
        {
            TcpListener hListener = new TcpListener(IPAddress.Loopback, Int32.Parse(args[0]));
            hListener.Start();
            Console.WriteLine("listening on " + hListener.LocalEndpoint);
            while (true)
            {
                TcpClient hClient = hListener.AcceptTcpClient();
                Task.Run(() => Program.Refuse(hClient));
            }
        }

        /// <summary>要求行を出力し、ヘッダーを読み終えてから 403 を返します。</summary>
        /// <param name="hClient">接続</param>
        private static void Refuse(TcpClient hClient)
        {
            using (hClient)
            using (NetworkStream hStream = hClient.GetStream())
            using (StreamReader hReader = new StreamReader(hStream, Encoding.ASCII))
            {
                string strRequest = hReader.ReadLine();
                while (!String.IsNullOrEmpty(hReader.ReadLine()))
                {
                }
                byte[] hResponse = Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                hStream.Write(hResponse, 0, hResponse.Length);
                Console.WriteLine(strRequest);
            }
        }
    }
}
