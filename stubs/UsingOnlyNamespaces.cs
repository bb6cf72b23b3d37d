// Stand-in for namespaces of the engine and third-party assets that src/ names only in `using`
// lines (Unity's SceneManagement, Serialization and SocialPlatforms, DOTween, MadCommons, Full
// Serializer, the store plugin, the Android native plugin's newer namespaces): empty, nothing of
// them is used. An empty namespace is not visible from another assembly, so src/Game.csproj
// compiles this file itself.

namespace DG.Tweening
{
}

namespace MadCommons
{
}

namespace FullSerializer
{
}

namespace Stores
{
}

namespace Stores.Platforms
{
}

namespace SA.Android.GMS.Multiplayer
{
}

namespace SA.Android.Unions
{
}

namespace UnityEngine.SceneManagement
{
}

namespace UnityEngine.Serialization
{
}

namespace UnityEngine.SocialPlatforms
{
}
