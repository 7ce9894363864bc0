// A plain stand-in for the Unity namespaces that the scripts name only in a using directive.
namespace UnityEngine.SceneManagement { }
namespace UnityEngine.UIElements { }
namespace UnityEngine.EventSystems { }
namespace UnityEngine.Audio { }
namespace UnityEngine.Rendering { }
namespace UnityEngine.Tilemaps { }
namespace UnityEngine.Events { }
namespace Unity.Mathematics { }
