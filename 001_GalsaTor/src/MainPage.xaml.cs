/*
 * Hosts the page and asks SISouthWest, during construction, whether the hosting URLs pass its
 * check. Only when the check fails does it keep the returned Uri in hNS and go on to contact a
 * server once the control has loaded. In that case a 20-byte ID is derived and written as 40 hex
 * digits into an activation URL, together with a prefix taken from the redirect host, and fetched
 * asynchronously. The reply is opened as a resource package, and its Manifest.xml entry is copied
 * into memory and read through. The two button handlers read hNS as a Uri to show it and to
 * navigate to it.
 */
namespace GalsaTor
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Resources;
    using System.Xml;

    /// <summary>ページの概要です。</summary>
    public partial class MainPage : UserControl
    {
        /// <summary>リダイレクト先の URL（検証に成功した場合は null）</summary>
        private object hNS;

        /// <summary>UniqueID（20 バイト）</summary>
        private object hID;

        /// <summary>ページを生成します。</summary>
        public MainPage()
        {
            // Created before InitializeComponent, but Init runs only after it, so the XAML content
            // already exists when Init may install this control as the RootVisual and lay it out.
            SISouthWest hSouthWest = new SISouthWest();

            // パーシャルクラスの構築（XAMLで構造を記述）
            InitializeComponent();

            // サウスウエスト初期化
            this.hNS = hSouthWest.Init(this);

            // リダイレクトが必要な場合……。
            if (this.hNS != null)
            {
                // 読み込み完了後に認証サーバへ問い合わせる
                base.Loaded += MainPage_Loaded;
            }
        }

        /// <summary>パーシャルクラスの構築が終了したときに呼ばれる</summary>
        /// <param name="sender">使われていません</param>
        /// <param name="e">使われていません</param>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            byte[] hData = new byte[20];
            Stream.Null.Read(hData, 0, hData.Length);

            // The salt is the current tick count written as uppercase hex text, so each load gives
            // a different ID; for example, a tick value of 255 would give the UTF-8 bytes of "FF".
            byte[] hSalt = Encoding.UTF8.GetBytes(String.Format(CultureInfo.InvariantCulture, "{0:X}", DateTime.Now.Ticks));
            // PBKDF2 with 2048 iterations; GetBytes(20) takes the first 20 derived bytes, which is
            // exactly the length SerialKey indexes up to.
            Rfc2898DeriveBytes hKey = new Rfc2898DeriveBytes(hData, hSalt, 2048);
            this.hID = hKey.GetBytes(20);

            // 認証サーバへ問い合わせる
            WebClient hClient = new WebClient();
            // The handler is attached before the request starts, so the reply reaches
            // hClient_OpenReadCompleted.
            hClient.OpenReadCompleted += new OpenReadCompletedEventHandler(hClient_OpenReadCompleted);
            // AuthURL is evaluated here, so hID must already be set and hNS must hold a Uri.
            hClient.OpenReadAsync(this.AuthURL);
        }

        /// <summary>UniqueID（20 バイト = SHA-1 ハッシュサイズ）を 16 進数 40 桁の文字列で返す</summary>
        private string SerialKey
        {
            get
            {
                // Splits the 20 bytes into five groups of four, writes each byte as two lowercase
                // hex digits, and joins the groups with no separator; bytes 0x0A, 0xFF, … give
                // "0aff…". It must not be read before MainPage_Loaded has set hID.
                string[] hArray = new String[5];
                hArray[0] = String.Format(CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", ((byte[])this.hID)[0], ((byte[])this.hID)[1], ((byte[])this.hID)[2], ((byte[])this.hID)[3]);
                hArray[1] = String.Format(CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", ((byte[])this.hID)[4], ((byte[])this.hID)[5], ((byte[])this.hID)[6], ((byte[])this.hID)[7]);
                hArray[2] = String.Format(CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", ((byte[])this.hID)[8], ((byte[])this.hID)[9], ((byte[])this.hID)[10], ((byte[])this.hID)[11]);
                hArray[3] = String.Format(CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", ((byte[])this.hID)[12], ((byte[])this.hID)[13], ((byte[])this.hID)[14], ((byte[])this.hID)[15]);
                hArray[4] = String.Format(CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", ((byte[])this.hID)[16], ((byte[])this.hID)[17], ((byte[])this.hID)[18], ((byte[])this.hID)[19]);
                return String.Concat(hArray);
            }
        }

        /// <summary>http://chess.vendor.example/ の最初の「chess」の部分など</summary>
        private string Prefix
        {
            get
            {
                Match hMatch = this.hRegPrefix.Match((this.hNS as Uri).OriginalString);
                if (hMatch.Success)
                {
                    return hMatch.Groups[1].Value;
                }
                return "sw";
            }
        }

        /// <summary>認証サーバの URL</summary>
        private Uri AuthURL
        {
            // Combines the fixed activation path, the prefix and the 40-digit SerialKey, giving
            // …/activate/<prefix>/<40 hex digits>.
            get { return new Uri("http://legal.vendor.example/activate/" + this.Prefix + "/" + this.SerialKey, UriKind.Absolute); }
        }

        /// <summary>名前空間 URL URI に関する正規表現</summary>
        private Regex hRegPrefix = new Regex(@"^\s*[^:]+://(\w+)\..*\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

        /// <summary>認証サーバからの応答</summary>
        /// <param name="sender">必要ありません</param>
        /// <param name="e">処理に必要な情報</param>
        private void hClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // 例外発生時
            if (e.Error != null)
            {
                // A failed request ends handling silently and no manifest is read.
                return;
            }

            // キャンセル時
            if (e.Cancelled)
            {
                return;
            }

            MemoryStream hStreamManifest = new MemoryStream();
            using (Stream hStreamResult = e.Result)
            {
                // Treats the downloaded stream as a zipped resource package and opens its
                // Manifest.xml entry; a missing entry gives null, which is turned into an
                // exception.
                StreamResourceInfo hResInfo = Application.GetResourceStream(new StreamResourceInfo(hStreamResult, null), new Uri("/Manifest.xml", UriKind.Relative));
                if (hResInfo == null)
                {
                    throw new Exception();
                }

                // A 1,048,576-byte buffer filled by one Read; a read that fills it entirely is
                // rejected, so the manifest must be smaller than the buffer.
                byte[] hResBytes = new byte[1048576];

                using (Stream hStreamResource = hResInfo.Stream)
                {
                    int hDataLength = hStreamResource.Read(hResBytes, 0, hResBytes.Length);
                    if (hDataLength >= hResBytes.Length)
                    {
                        throw new Exception();
                    }
                    // Only the bytes actually read are copied into the in-memory stream.
                    hStreamManifest.Write(hResBytes, 0, hDataLength);
                    hStreamResource.Close();
                }
                hStreamResult.Close();
            }
            this.ParseManifest(hStreamManifest);
        }

        private void ParseManifest(Stream hStreamManifest)
        {
            XmlReader hReader = XmlReader.Create(hStreamManifest);
            hReader.Read();
            while (hReader.Read())
            {
            }
        }

        /// <summary>起動ボタンを押したとき……。</summary>
        /// <param name="sender">必要ありません</param>
        /// <param name="e">処理に必要な情報</param>
        private void hButtonSplash_Click(object sender, RoutedEventArgs e)
        {
            // Navigates the top-level browser window to the redirect Uri; any exception is caught
            // and ignored, so a failing navigation leaves the page as it is.
            try
            {
                // 親ドキュメントにナビゲートすべし
                HtmlPage.Window.Navigate(this.hNS as Uri, "_top", "");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the redirect address as the button text, which needs Init to have returned a Uri.
        /// </summary>
        private void hButton_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Button).Content = (this.hNS as Uri).OriginalString;
        }
    }
}
