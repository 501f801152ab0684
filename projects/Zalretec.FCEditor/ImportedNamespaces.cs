// Namespaces that some node files import but from which they use nothing: the editor's own ones have no types in the
// sources, the NodeNetwork ones are toolkit parts the stand-in in stubs/NodeNetwork does not have
// (NodeNetwork.Toolkit.NodeViewModel is not even a NodeNetwork namespace). Declared here so that those using lines resolve.
namespace Zalretec.FCEditor.Extensions { }
namespace Zalretec.FCEditor.Adlib.Rex { }
namespace Zalretec.FCEditor.Models.Types { }
namespace NodeNetwork.Toolkit.NodeList { }
namespace NodeNetwork.Toolkit.Layout.ForceDirected { }
namespace NodeNetwork.Toolkit.NodeViewModel { }
