// Silverlight の代役: System.Windows.Controls の、パーツと起動が呼ぶ型とメンバーだけを持つ簡易版です。
// InitializeComponent は、ビルドが生成する InitializeComponent と Application.LoadComponent の代わりに、
// パーツに埋め込まれたページの XAML から要素を組み立てます。
namespace System.Windows.Controls
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Xml.Linq;

    /// <summary>ユーザーコントロールです。</summary>
    public class UserControl : FrameworkElement
    {
        /// <summary>XAML の x: 名前空間</summary>
        private const string strXaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>中身の要素</summary>
        public UIElement Content { get; set; }

        /// <summary>x:Class がこのクラスである XAML を読み込み、要素を組み立てます。</summary>
        protected void InitializeComponent()
        {
            Assembly hAssembly = this.GetType().Assembly;
            foreach (string strName in hAssembly.GetManifestResourceNames().Where(strName => strName.EndsWith(".xaml", StringComparison.Ordinal)))
            {
                XElement hRoot;
                using (Stream hStream = hAssembly.GetManifestResourceStream(strName))
                {
                    hRoot = XElement.Load(hStream);
                }
                if ((string)hRoot.Attribute(XName.Get("Class", UserControl.strXaml)) == this.GetType().FullName)
                {
                    this.Content = this.Build(hRoot.Elements().Single());
                    return;
                }
            }
        }

        /// <summary>XAML の要素から表示要素を作り、名前とイベントハンドラーを設定します。</summary>
        /// <param name="hNode">XAML の要素</param>
        /// <returns>表示要素</returns>
        private FrameworkElement Build(XElement hNode)
        {
            FrameworkElement hElement = (FrameworkElement)Activator.CreateInstance(typeof(UserControl).Assembly.GetType("System.Windows.Controls." + hNode.Name.LocalName, true));
            foreach (XAttribute hAttribute in hNode.Attributes())
            {
                if (hAttribute.Name == XName.Get("Name", UserControl.strXaml))
                {
                    hElement.Name = hAttribute.Value;
                    continue;
                }
                // Every attribute other than x:Name is taken as an event and bound to a method of
                // this control with that name. Silverlight's XAML loader also sets properties,
                // such as a Button's Content, from attributes; this stub does not.
                EventInfo hEvent = hElement.GetType().GetEvent(hAttribute.Name.LocalName);
                hEvent.AddEventHandler(hElement, Delegate.CreateDelegate(hEvent.EventHandlerType, this, hAttribute.Value));
            }
            foreach (XElement hChild in hNode.Elements())
            {
                ((Grid)hElement).Children.Add(this.Build(hChild));
            }
            return hElement;
        }
    }

    /// <summary>子要素を並べるグリッドです。</summary>
    public class Grid : FrameworkElement
    {
        /// <summary>子要素</summary>
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    /// <summary>ボタンです。</summary>
    public class Button : FrameworkElement
    {
        /// <summary>表示内容</summary>
        public object Content { get; set; }

        /// <summary>クリックされたとき</summary>
        public event RoutedEventHandler Click;

        /// <summary>Click イベントを発生させます。</summary>
        internal void RaiseClick()
        {
            if (this.Click != null)
            {
                this.Click(this, new RoutedEventArgs());
            }
        }
    }
}
