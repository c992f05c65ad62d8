// Stand-in for DOTween's namespaces (not DOTween's code): the project imports them but calls nothing.
namespace DG.Tweening
{
    internal static class DOTween
    {
    }
}

namespace DG.Tweening.Core.Easing
{
    internal static class EaseManager
    {
    }
}
