/*
 * Application class of the part: the constructor subscribes to Startup, and the handler creates a
 * MainPage without keeping it. StartApp does nothing.
 */
namespace GalsaTor
{
    using System.Windows;

    /// <summary>プラグインが生成するアプリケーションです。</summary>
    public class App : Application
    {
        /// <summary>アプリケーションを生成します。</summary>
        public App()
        {
            // Subscribing in the constructor puts the handler in place before the host raises
            // Startup; the launcher under stubs raises it right after creating the instance.
            this.Startup += this.Application_Startup;
        }

        /// <summary>起動したとき、ページを生成する（配置先が保護 URL でなければ、ページ自身がスプラッシュとして表示される）</summary>
        /// <param name="sender">使われていません</param>
        /// <param name="e">使われていません</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The page is not stored, so anything shown depends on what MainPage does while it is
            // being built.
            new MainPage();
        }

        /// <summary>スプラッシュがルート要素になった直後に、ページの初期化から呼ばれる（このパーツには、その先に起動するものはありません）</summary>
        public void StartApp()
        {
        }
    }
}
