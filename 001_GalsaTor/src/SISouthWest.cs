/*
 * Checks where the application runs. The hosting page URL and the XAP URL are each cut into
 * '/'-bounded prefixes, every prefix is hashed with HMAC-SHA256, and the run is accepted only when
 * both hash lists contain the expected hex hash. Both the key and that hash come from strData1,
 * split at character 64. When accepted, Init returns null; otherwise it may install the given
 * element as root and start the application through reflection, then it returns the redirect Uri.
 */
namespace GalsaTor
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    /// <summary>配置先の URL を検証するクラスです。</summary>
    public class SISouthWest
    {
        internal SISouthWest()
        {
        }

        /// <summary>表示用 URL</summary>
        private string PageURL
        {
            get
            {
                try
                {
                    // If HtmlPage access throws, the empty string returned instead yields an empty
                    // hash list from GetPartial and so fails the check.
                    return HtmlPage.Document.DocumentUri.AbsoluteUri;
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>XAP ファイルの URL</summary>
        private string AppURL
        {
            get
            {
                try
                {
                    // The absolute address of the .xap package; a failure likewise gives an empty
                    // string and a failed check.
                    return Application.Current.Host.Source.AbsoluteUri;
                }
                catch
                {
                    return "";
                }
            }
        }

        private const string strData0 = "89bd438913bac43672cf5c28fe279765621dd03f483ce22790f2d31426691941af40518b3e35c3f4194e58b6de443feb";

        /// <summary>保護 URL のハッシュ値（先頭 64 桁）と HMAC の鍵（残り）</summary>
        private const string strData1 = "1620afc9472411c21b62975214dc5a12444a9d4e6fed87d39361632cbfcc7ca57ca3ee872b89b8f94caadd0599635f2d";

        /// <summary>リダイレクト先の URL</summary>
        private const string strData2 = "http://chess.vendor.example/";

        /// <summary>公開鍵と署名</summary>
        private static readonly byte[] hSignature = { 0x00 };

        /// <summary>URL の先頭から '/' ごとに区切った各部分の HMAC-SHA256 ハッシュ値を求める</summary>
        /// <param name="strInput">URL</param>
        /// <returns>16 進表記のハッシュ値の配列（URL が null のときは null）</returns>
        private string[] GetPartial(string strInput)
        {
            if (strInput == null)
            {
                return null;
            }
            // The key is the UTF-8 bytes of strData1 from character 64 onward, used as text rather
            // than parsed as hex.
            HMACSHA256 hHashFunction = new HMACSHA256(Encoding.UTF8.GetBytes(SISouthWest.strData1.Substring(64)));
            string[] hArray = strInput.Split('/');
            int hCount = hArray.Length;
            List<string> hList = new List<string>();
            for (int hIndex = 3; hIndex <= hCount; ++hIndex)
            {
                string hInput = String.Join("/", hArray, 0, hIndex);
                if (hIndex < hCount)
                {
                    hInput += "/";
                }
                else
                {
                    if (hArray[hCount - 1] == "")
                    {
                        continue;
                    }
                }
                byte[] hBytes = Encoding.UTF8.GetBytes(hInput);
                string strResult = ToHexString(hHashFunction.ComputeHash(hBytes, 0, hBytes.Length));
                hList.Add(strResult);
            }
            return hList.ToArray();
        }

        /// <summary>16 進表記での文字列に変換する</summary>
        /// <param name="hBytes">バイト列</param>
        /// <returns>12abcd34dffe0012...</returns>
        private static string ToHexString(byte[] hBytes)
        {
            // Two lowercase digits per byte, so a 32-byte HMAC gives 64 characters; the case
            // matters because Init compares these strings exactly.
            string strResult = "";
            foreach (byte hByte in hBytes)
            {
                strResult += String.Format(CultureInfo.InvariantCulture, "{0:x2}", hByte);
            }
            return strResult;
        }

        /// <summary>16 進表記による文字列をバイト列に変換する</summary>
        /// <param name="strHex">
        /// 12ABcd34dfFE0012...
        /// </param>
        /// <returns>バイト列</returns>
        private static byte[] ToHexBytes(string strHex)
        {
            List<Byte> hList = new List<Byte>();
            // Parses two characters at a time as hex in either case; an odd-length input makes the
            // last Substring throw.
            for (int hIndex = 0; hIndex < strHex.Length; hIndex += 2)
            {
                hList.Add(Byte.Parse(strHex.Substring(hIndex, 2), System.Globalization.NumberStyles.HexNumber));
            }
            return hList.ToArray();
        }

        /// <summary>アプリケーション初期化</summary>
        /// <returns>リダイレクト先の URL（検証に成功した場合は null）</returns>
        internal object Init(UIElement hUI)
        {
            // 保護 URL のハッシュ値を 16 進文字列へ
            string strSignature = SISouthWest.ToHexString(SISouthWest.ToHexBytes(SISouthWest.strData1.Substring(0, 64)));

            // 現在の URL
            string[] PageHashes = this.GetPartial(this.PageURL);

            // アプリケーションの URL
            string[] XAPHashes;
            // The XAP URL is checked only after the page URL matched, and both must contain a
            // prefix whose hash equals the expected one.
            if (PageHashes != null && Array.IndexOf(PageHashes, strSignature) >= 0)
            {
                XAPHashes = this.GetPartial(this.AppURL);

                // 署名が見つかった場合、終了
                if (XAPHashes != null && Array.IndexOf(XAPHashes, strSignature) >= 0)
                {
                    // null tells MainPage that no redirect and no activation request are needed.
                    return null;
                }
            }

            // 起動
            Application hApplication = Application.Current;
            // Only when nothing is shown yet: the element becomes the root, is laid out, and the
            // application's public method named StartApp is invoked by reflection with no
            // arguments.
            if (hApplication.RootVisual == null)
            {
                hApplication.RootVisual = hUI;
                hUI.UpdateLayout();
                hApplication.GetType().GetMethod("StartApp").Invoke(hApplication, null);
            }

            // リダイレクト先の URL を返す
            return new Uri(SISouthWest.strData2, UriKind.Absolute);
        }
    }
}
