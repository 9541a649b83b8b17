/*
 * Each built part runs in its own process through the launcher under stubs/Silverlight, and the
 * tests compare the process's standard output with the expected splash tree and navigate lines. A
 * class fixture starts the refusing activation server once on a free port and queues the request
 * lines it prints. Every part process gets HTTP_PROXY pointing at that server, so the activation
 * test can read the part's request from the shared queue. Run and Start build the dotnet command
 * line and write the input. Finish then closes standard input so the launcher's read loop ends,
 * and checks standard error and the exit code.
 */
namespace GalsaTor.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Xunit;

    /// <summary>README のとおりに起動プログラムで各パーツを動かすテストです（パーツごとに別プロセス）。</summary>
    public class PartTests : IClassFixture<PartTests.Server>
    {
        /// <summary>ページのアドレス（保護 URL ではない）</summary>
        private const string strPage = "http://www.example.test/chess/index.html";

        /// <summary>XAP のアドレス</summary>
        private const string strXap = "http://www.example.test/chess/ClientBin/GalsaTor.xap";

        /// <summary>スプラッシュの表示</summary>
        private const string strSplash = "MainPage\n  Grid LayoutRoot\n    Button hButtonSplash http://chess.vendor.example/\n";

        /// <summary>ライセンスサーバの代役</summary>
        private readonly Server hServer;

        /// <summary>
        /// xUnit passes the same Server instance to every test in this class, so its port and line
        /// queue are shared between tests.
        /// </summary>
        public PartTests(Server hServer)
        {
            this.hServer = hServer;
        }

        [Theory]
        [InlineData("001_GalsaTor")]
        [InlineData("002_GalsaTor")]
        public void SplashShowsRedirectAddressAndClickOpensItInTopWindow(string strPart)
        {
            // The expected output has two parts. The tree lines come from the launcher's Load
            // right after startup. The navigate line is printed by the stub HtmlWindow.Navigate
            // when the button is clicked.
            Assert.Equal(PartTests.strSplash + "navigate http://chess.vendor.example/ _top\n", this.Run(strPart, "click hButtonSplash\n", PartTests.strPage, PartTests.strXap));
        }

        [Theory]
        [InlineData("001_GalsaTor")]
        [InlineData("002_GalsaTor")]
        public void WithoutPageAccessSplashStaysAndClickThrowsNothing(string strPart)
        {
            // With no addresses given, the launcher leaves the page address and Host.Source null,
            // so page access throws inside the part. The click must print nothing and must not
            // escape as an error, because Finish requires empty standard error and exit code 0.
            Assert.Equal(PartTests.strSplash, this.Run(strPart, "click hButtonSplash\n"));
        }

        [Theory]
        [InlineData("001_GalsaTor", @"^GET http://legal\.vendor\.example/activate/chess/[0-9a-f]{40} HTTP/1\.1$")]
        [InlineData("002_GalsaTor", @"^GET http://www\.vendor\.example/activate/[0-9a-f]{40} HTTP/1\.1$")]
        public void ActivationRequestIsRefusedAndSplashStays(string strPart, string strRequest)
        {
            // The queue is shared with the other tests, so leftover lines are drained first.
            // Without a timeout, TryTake returns false as soon as the queue is empty.
            while (this.hServer.hLines.TryTake(out _))
            {
            }
            // No input is written yet, so the part is still running when its activation request
            // reaches the server.
            using (Process hProcess = this.Start(strPart, PartTests.strPage, PartTests.strXap))
            {
                string strLine;
                // The wait is up to 60 seconds; the test fails if no request line arrives in that
                // time.
                Assert.True(this.hServer.hLines.TryTake(out strLine, TimeSpan.FromSeconds(60)));
                // The patterns require a GET through the proxy with an absolute URL that ends in
                // exactly 40 lowercase hexadecimal characters.
                Assert.Matches(strRequest, strLine);

                // 代役は拒否を送ってから要求行を出力する。パーツが拒否を受け取るまで少し待ってからクリックする
                Thread.Sleep(500);
                hProcess.StandardInput.Write("click hButtonSplash\n");
                // After the refusal, the output is the same as in the first test: the splash stays
                // and the click still navigates the top window.
                Assert.Equal(PartTests.strSplash + "navigate http://chess.vendor.example/ _top\n", PartTests.Finish(hProcess));
            }
        }

        /// <summary>パーツを起動し、入力を渡して、出力を返します。</summary>
        private string Run(string strPart, string strInput, params string[] hAddresses)
        {
            // The whole input is written before Finish closes standard input, so every command
            // reaches the launcher.
            using (Process hProcess = this.Start(strPart, hAddresses))
            {
                hProcess.StandardInput.Write(strInput);
                return PartTests.Finish(hProcess);
            }
        }

        /// <summary>README のとおりにパーツを起動します（要求はライセンスサーバの代役へ）。</summary>
        private Process Start(string strPart, params string[] hAddresses)
        {
            // The launcher is run as a built dll through dotnet, with all three standard streams
            // redirected.
            ProcessStartInfo hInfo = PartTests.Dotnet("stubs/Silverlight", "Silverlight.dll");
            // The argument order matches the launcher's Main: part dll first, then the page
            // address, then the XAP address, the last two only when given.
            hInfo.ArgumentList.Add(PartTests.Output(strPart, "GalsaTor.dll"));
            foreach (string strAddress in hAddresses)
            {
                hInfo.ArgumentList.Add(strAddress);
            }
            // The proxy points at the fixture's port. Removing the lowercase and NO_PROXY variants
            // leaves the uppercase value as the only proxy setting, with no host excluded from it.
            hInfo.Environment["HTTP_PROXY"] = "http://127.0.0.1:" + this.hServer.iPort;
            hInfo.Environment.Remove("http_proxy");
            hInfo.Environment.Remove("NO_PROXY");
            hInfo.Environment.Remove("no_proxy");
            return Process.Start(hInfo);
        }

        /// <summary>入力を閉じ、終了コード 0 と空のエラー出力を確かめて、出力を返します。</summary>
        private static string Finish(Process hProcess)
        {
            // Closing standard input makes the launcher's Console.ReadLine return null, which ends
            // its loop and lets the process exit.
            hProcess.StandardInput.Close();
            string strOutput = hProcess.StandardOutput.ReadToEnd();
            Assert.Equal("", hProcess.StandardError.ReadToEnd());
            hProcess.WaitForExit();
            Assert.Equal(0, hProcess.ExitCode);
            // Line endings are normalized so the expected strings written with \n also match
            // output that uses \r\n.
            return strOutput.Replace("\r\n", "\n");
        }

        /// <summary>ビルドされたプログラムを dotnet で起動する設定を作ります。</summary>
        private static ProcessStartInfo Dotnet(string strProject, string strAssembly)
        {
            ProcessStartInfo hInfo = new ProcessStartInfo("dotnet");
            hInfo.ArgumentList.Add(PartTests.Output(strProject, strAssembly));
            hInfo.RedirectStandardInput = true;
            hInfo.RedirectStandardOutput = true;
            hInfo.RedirectStandardError = true;
            return hInfo;
        }

        /// <summary>プロジェクトの出力（このテストと同じ構成）のパスを返します。</summary>
        private static string Output(string strProject, string strAssembly)
        {
            // The search walks up from the test's output directory and stops only at a directory
            // that contains Security.slnx.
            string strRoot = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(strRoot, "Security.slnx")))
            {
                // BaseDirectory ends with a separator, so the trailing slash is removed first;
                // otherwise GetDirectoryName would return the same directory.
                strRoot = Path.GetDirectoryName(strRoot.TrimEnd('/'));
            }
            // Take a test output directory root/tests/Security.Tests/bin/Debug. Then strBin is
            // bin/Debug, and the launcher is looked up at
            // root/stubs/Silverlight/bin/Debug/Silverlight.dll, which is the same configuration as
            // the tests.
            string strBin = Path.GetRelativePath(Path.Combine(strRoot, "tests/Security.Tests"), AppContext.BaseDirectory);
            return Path.Combine(strRoot, strProject, strBin, strAssembly);
        }

        /// <summary>ライセンスサーバの代役を空いているポートで動かし、出力する要求行を集めます。</summary>
        public sealed class Server : IDisposable
        {
            /// <summary>
            /// This holds the request lines the server prints after its first line. A test takes
            /// them from here, with or without waiting.
            /// </summary>
            internal readonly BlockingCollection<string> hLines = new BlockingCollection<string>();

            internal readonly int iPort;

            private readonly Process hProcess;

            public Server()
            {
                ProcessStartInfo hInfo = PartTests.Dotnet("stubs/ActivationServer", "ActivationServer.dll");
                // Port 0 makes the server listen on any free port; its first output line reports
                // the port it chose.
                hInfo.ArgumentList.Add("0");
                this.hProcess = Process.Start(hInfo);
                this.iPort = Int32.Parse(Regex.Match(this.hProcess.StandardOutput.ReadLine(), @":(\d+)$").Groups[1].Value);
                // A background reader moves each later output line into hLines until the server's
                // standard output closes.
                Task.Run(() =>
                {
                    string strLine;
                    while ((strLine = this.hProcess.StandardOutput.ReadLine()) != null)
                    {
                        this.hLines.Add(strLine);
                    }
                });
            }

            public void Dispose()
            {
                // The server's accept loop never ends by itself, so the process is killed rather
                // than waited for.
                this.hProcess.Kill();
                this.hProcess.Dispose();
            }
        }
    }
}
