// Silverlight の代役: System.Windows.Resources の、パーツが呼ぶメンバーだけを持つ簡易版です。
namespace System.Windows.Resources
{
    using System.IO;

    /// <summary>リソースのストリームです。</summary>
    public class StreamResourceInfo
    {
        /// <summary>ストリームと MIME タイプから生成します。</summary>
        /// <param name="hStream">ストリーム</param>
        /// <param name="strContentType">MIME タイプ</param>
        public StreamResourceInfo(Stream hStream, string strContentType)
        {
            this.Stream = hStream;
        }

        /// <summary>ストリーム</summary>
        public Stream Stream { get; private set; }
    }
}
