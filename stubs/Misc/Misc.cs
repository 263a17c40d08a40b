// Stand-ins for libraries src only imports or barely touches (XftWeapon, Klak.Motion, Parallax, FIMSpace.FTail):
// plain stand-ins. A namespace exists in a referenced assembly only through a type, so each holds one empty type.
using UnityEngine;

namespace XftWeapon { public class XWeaponTrail : MonoBehaviour { } }
namespace Klak.Motion { public class BrownianMotion : MonoBehaviour { } }
namespace Parallax { public class ParallaxLayer : MonoBehaviour { } }
namespace FIMSpace.FTail { public class FTail_AnimatorBlending : MonoBehaviour { } }
