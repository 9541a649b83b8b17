// Silverlight の代役: System.Windows の、パーツと起動が呼ぶ型とメンバーだけを持つ簡易版です。
namespace System.Windows
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Windows.Resources;

    /// <summary>起動時に渡される情報です。</summary>
    public class StartupEventArgs : EventArgs
    {
    }

    /// <summary>Startup イベントのハンドラーです。</summary>
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    /// <summary>ルーティングイベントの情報です。</summary>
    public class RoutedEventArgs : EventArgs
    {
    }

    /// <summary>ルーティングイベントのハンドラーです。</summary>
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>プラグインのホスト情報です。</summary>
    public class SilverlightHost
    {
        /// <summary>XAP ファイルの URL</summary>
        public Uri Source { get; internal set; }
    }

    /// <summary>アプリケーションの基底クラスです。</summary>
    public class Application
    {
        /// <summary>アプリケーションを生成し、現在のアプリケーションにします。</summary>
        public Application()
        {
            this.Host = new SilverlightHost();
            Application.Current = this;
        }

        /// <summary>現在のアプリケーション</summary>
        public static Application Current { get; private set; }

        /// <summary>ホスト情報</summary>
        public SilverlightHost Host { get; private set; }

        /// <summary>表示されるルート要素</summary>
        public UIElement RootVisual { get; set; }

        /// <summary>プラグインがアプリケーションを起動したとき</summary>
        public event StartupEventHandler Startup;

        /// <summary>Startup イベントを発生させます。</summary>
        internal void RaiseStartup()
        {
            if (this.Startup != null)
            {
                // The arguments carry no InitParams, unlike Silverlight's StartupEventArgs.
                this.Startup(this, new StartupEventArgs());
            }
        }

        /// <summary>ZIP パッケージから指定されたエントリを取り出します。</summary>
        /// <param name="hZipInfo">ZIP パッケージのストリーム</param>
        /// <param name="hUri">エントリの相対 URI</param>
        /// <returns>エントリの内容（見つからない場合は null）</returns>
        public static StreamResourceInfo GetResourceStream(StreamResourceInfo hZipInfo, Uri hUri)
        {
            using (ZipArchive hArchive = new ZipArchive(hZipInfo.Stream, ZipArchiveMode.Read, true))
            {
                ZipArchiveEntry hEntry = hArchive.GetEntry(hUri.OriginalString.TrimStart('/'));
                if (hEntry == null)
                {
                    return null;
                }
                MemoryStream hStream = new MemoryStream();
                using (Stream hEntryStream = hEntry.Open())
                {
                    hEntryStream.CopyTo(hStream);
                }
                hStream.Position = 0;
                return new StreamResourceInfo(hStream, null);
            }
        }
    }

    /// <summary>表示要素の基底クラスです。</summary>
    public class UIElement
    {
        /// <summary>レイアウトを更新します（代役には描画がないため何もしません）。</summary>
        public void UpdateLayout()
        {
        }
    }

    /// <summary>名前と Loaded イベントを持つ要素です。</summary>
    public class FrameworkElement : UIElement
    {
        /// <summary>x:Name の名前</summary>
        public string Name { get; internal set; }

        /// <summary>要素が読み込まれたとき</summary>
        public event RoutedEventHandler Loaded;

        /// <summary>Loaded イベントを発生させます。</summary>
        internal void RaiseLoaded()
        {
            if (this.Loaded != null)
            {
                this.Loaded(this, new RoutedEventArgs());
            }
        }
    }
}
