// Silverlight の代役: System.Windows.Browser の、パーツが呼ぶメンバーだけを持つ簡易版です。
// ページのアドレスなしで起動された場合は、HTML へのアクセスがないプラグインと同じく例外を投げます。
namespace System.Windows.Browser
{
    using System;

    /// <summary>ホストしているページです。</summary>
    public static class HtmlPage
    {
        /// <summary>ページのアドレス（なければ null）</summary>
        internal static Uri hDocumentUri;

        /// <summary>ページのドキュメント</summary>
        public static HtmlDocument Document
        {
            get { return new HtmlDocument(HtmlPage.Check()); }
        }

        /// <summary>ページのウィンドウ</summary>
        public static HtmlWindow Window
        {
            get { HtmlPage.Check(); return new HtmlWindow(); }
        }

        /// <summary>HTML へのアクセスができるか確かめます。</summary>
        private static Uri Check()
        {
            if (HtmlPage.hDocumentUri == null)
            {
                throw new InvalidOperationException("HTML へのアクセスがありません。");
            }
            return HtmlPage.hDocumentUri;
        }
    }

    /// <summary>ページのドキュメントです。</summary>
    public class HtmlDocument
    {
        internal HtmlDocument(Uri hUri)
        {
            this.DocumentUri = hUri;
        }

        /// <summary>ドキュメントのアドレス</summary>
        public Uri DocumentUri { get; private set; }
    }

    /// <summary>ページのウィンドウです。</summary>
    public class HtmlWindow
    {
        /// <summary>指定したウィンドウでアドレスを開きます（開くアドレスとウィンドウを出力します）。</summary>
        /// <param name="hUri">開くアドレス</param>
        /// <param name="strTarget">ウィンドウ名</param>
        /// <param name="strFeatures">ウィンドウの機能（使われていません）</param>
        public void Navigate(Uri hUri, string strTarget, string strFeatures)
        {
            // Silverlight's HtmlWindow.Navigate opens the address in the named window. This stub
            // opens nothing: it only prints the address and the target name, and it ignores the
            // features argument.
            Console.WriteLine("navigate " + hUri.OriginalString + " " + strTarget);
        }
    }
}
