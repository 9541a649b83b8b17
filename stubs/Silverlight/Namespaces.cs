// Silverlight の代役: パーツが using するだけの名前空間です。型は持たず、各パーツへ一緒にコンパイルされます。
namespace System.Windows.Documents
{
}

namespace System.Windows.Ink
{
}

namespace System.Windows.Media.Animation
{
}
