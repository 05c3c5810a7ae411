// Stand-in for namespaces that src only imports (DamageNumbersPro, cowsins, SRXD,
// Coffee.UIParticle, Febucci.UI.Effects, Febucci.TextAnimatorForUnity.Rendering_Monitors): one internal
// placeholder each, so the `using` directives compile and nothing can clash with src's names.
namespace DamageNumbersPro { internal static class Placeholder { } }
namespace cowsins { internal static class Placeholder { } }
namespace SRXD { internal static class Placeholder { } }
namespace Coffee.UIParticle { internal static class Placeholder { } }
namespace Febucci.UI.Effects { internal static class Placeholder { } }
namespace Febucci.TextAnimatorForUnity.Rendering_Monitors { internal static class Placeholder { } }
