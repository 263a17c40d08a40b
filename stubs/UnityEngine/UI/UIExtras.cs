// Stand-ins for small UI add-ons src touches: UnityEngine.UI.ProceduralImage (an Image with rounded corners: plain, holds
// values), UnityEngine.UI.Extensions.UIScrollToSelection (plain: holds its target), and the UnityEngine.UIElements /
// UnityEngine.Video namespaces that src only imports (one empty type each so the namespace exists).
using UnityEngine.EventSystems;

namespace UnityEngine.UI.ProceduralImage
{
    public class ProceduralImage : Image
    {
    }
}

namespace UnityEngine.UI.Extensions
{
    public class UIScrollToSelection : UIBehaviour
    {
        public GameObject CurrentSelectedGameObject { get; set; }
    }
}

namespace UnityEngine.UIElements { public class VisualElement { } }

namespace UnityEngine.Video { public class VideoPlayer : Behaviour { } }
