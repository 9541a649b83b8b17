// Silverlight の代役: プラグインの役をする起動プログラムです。パーツを読み込み、ページと XAP のアドレスを与えて起動し、
// ルート要素を表示して、標準入力の「click 名前」をボタンに渡します。入力の終わりでページを閉じます。
namespace Silverlight
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;

    /// <summary>プラグインの役をするプログラムです。</summary>
    public static class Program
    {
        /// <summary>パーツを起動します。</summary>
        /// <param name="args">パーツの GalsaTor.dll のパス、ページのアドレス、XAP のアドレス</param>
        public static void Main(string[] args)
        {
            Assembly hAssembly = Assembly.LoadFrom(args[0]);
            HtmlPage.hDocumentUri = args.Length > 1 ? new Uri(args[1], UriKind.Absolute) : null;

            // Silverlight takes the entry type from the package manifest, but here it is the
            // assembly's only Application subclass, and Single throws if there are none or
            // several.
            Application hApplication = (Application)Activator.CreateInstance(hAssembly.GetTypes().Single(hType => typeof(Application).IsAssignableFrom(hType)));
            hApplication.Host.Source = args.Length > 2 ? new Uri(args[2], UriKind.Absolute) : null;
            hApplication.RaiseStartup();

            List<FrameworkElement> hElements = new List<FrameworkElement>();
            Program.Load(hApplication.RootVisual as FrameworkElement, 0, hElements);

            string strLine;
            while ((strLine = Console.ReadLine()) != null)
            {
                string[] hWords = strLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Button hButton = hElements.OfType<Button>().FirstOrDefault(hItem => hWords.Length == 2 && hWords[0] == "click" && hItem.Name == hWords[1]);
                if (hButton == null)
                {
                    Console.WriteLine("unknown: " + strLine);
                    continue;
                }
                hButton.RaiseClick();
            }
        }

        /// <summary>要素とその子孫に順に Loaded を発生させ、型、x:Name、表示内容を 1 行ずつ出力して集めます。</summary>
        /// <param name="hElement">要素</param>
        /// <param name="iDepth">要素の深さ</param>
        /// <param name="hElements">集めた要素</param>
        private static void Load(FrameworkElement hElement, int iDepth, List<FrameworkElement> hElements)
        {
            if (hElement == null)
            {
                return;
            }
            hElements.Add(hElement);
            hElement.RaiseLoaded();

            string strLine = new string(' ', 2 * iDepth) + hElement.GetType().Name;
            if (hElement.Name != null)
            {
                strLine += " " + hElement.Name;
            }
            if (hElement is Button)
            {
                strLine += " " + (hElement as Button).Content;
            }
            Console.WriteLine(strLine);

            // Only UserControl content and Grid children are walked, so elements in other
            // containers get no Loaded event, unlike Silverlight.
            if (hElement is UserControl)
            {
                Program.Load((hElement as UserControl).Content as FrameworkElement, iDepth + 1, hElements);
            }
            if (hElement is Grid)
            {
                foreach (UIElement hChild in (hElement as Grid).Children)
                {
                    Program.Load(hChild as FrameworkElement, iDepth + 1, hElements);
                }
            }
        }
    }
}
