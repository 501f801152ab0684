/*
 * Keeps the editor state for a node-graph sequence: a NodeNetwork graph, a palette of node
 * factories, and a code-output model whose changes cause a recompile through a Sequencer. Saving
 * walks the graph into an XML tree, nodes first and then connections. Loading parses a file and
 * migrates older editor versions in place, rewriting the file. It then restores the common
 * attributes, then the nodes, and finally the connections, which look nodes and ports up by the
 * IDs restored just before. ResetNetwork clears the graph and recreates the fixed Sequence and
 * Initialization root nodes, binding their flow lists into the code output, and every load runs it
 * first. The commands exposed to the view build themselves lazily and call these methods.
 */
using Zalretec.FCEditor.Models;
using Zalretec.FCEditor.Models.Sequencer;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.ViewModels.Nodes;
using Zalretec.FCEditor.ViewModels.Nodes.Converters;
using Zalretec.FCEditor.ViewModels.Nodes.Functions;
using Zalretec.FCEditor.ViewModels.Nodes.Inputs;
using Zalretec.FCEditor.ViewModels.Nodes.Terminator;
using Zalretec.FCEditor.ViewModels.Outputs;
using Microsoft.Win32;
using NodeNetwork.ViewModels;
using ReactiveUI;
using DynamicData;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using System.ComponentModel;
using static ReactiveUI.IReactiveObjectExtensions;
using System;
using System.Threading;
using Zalretec.FCEditor.ViewModels.Nodes.Parametrization;
using Zalretec.FCEditor.ViewModels.Nodes.Branching;
using Zalretec.FCEditor.ViewModels.Inputs;
using System.Globalization;
using Zalretec.FCEditor.Interfaces;

namespace Zalretec.FCEditor.ViewModels
{
  /// <summary>
  /// Exposes the commands, graph, compiled sequence and validity flag that the main window binds
  /// to; the backing-field setters raise change notifications through ReactiveUI so bound views
  /// update.
  /// </summary>
  public class MainViewModel : ReactiveObject
  {
    /// <summary>
    /// Written as EditorVersion on every save and compared with a file's EditorVersion in
    /// UpdateSequence: a higher file version is rejected, a lower one is migrated step by step up
    /// to this value, and an equal one loads unchanged.
    /// </summary>
    public static readonly Version SEQUENCE_EDITOR_VERSION = new Version(1, 1);

    // output nodes
    public const string SEQUENCE = "Sequence";
    /// <summary>
    /// Root node names also act as identifiers: LoadNodes compares the saved Name attribute of a
    /// root entry with these constants to decide which root node receives the stored position.
    /// </summary>
    public const string INITIALIZATION = "Initialization";
    public const string ERROR = "Error";

    /// <summary>
    /// Root nodes are replaced by ResetNetwork on every new or load, and LoadNodes sets InitNode
    /// and ErrorNode to null when the file has no matching root entry, so code reading them must
    /// allow null.
    /// </summary>
    public RootNodeViewModel InitNode { get; set; }
    public RootNodeViewModel SequenceNode { get; set; }
    public RootNodeViewModel ErrorNode { get; set; }

    /// <summary>
    /// Set after a successful save or load and cleared by ClearNetwork; SaveSequenceCommand can
    /// execute only while it names a file that exists.
    /// </summary>
    public string? CurrentFileName { get; set; }

    private FCSequenceInC? _CurrentSequence;
    /// <summary>
    /// Result of the latest compile attempt, or null when compilation threw.
    /// </summary>
    public FCSequenceInC? CurrentSequence
    {
      get => _CurrentSequence;
      set { this.RaiseAndSetIfChanged(ref _CurrentSequence, value); }
    }

    private bool _IsSequenceValid = false;
    /// <summary>
    /// Mirrors whether CurrentSequence is non-null and is recomputed after every compile attempt,
    /// successful or not.
    /// </summary>
    public bool IsSequenceValid
    {
      get => _IsSequenceValid;
      set { this.RaiseAndSetIfChanged(ref _IsSequenceValid, value); }
    }

    private ICommand? _NewSequenceCommand;
    public ICommand NewSequenceCommand
    {
      get
      {
        // Created on first access and then cached, so every binding receives the same command
        // instance.
        return _NewSequenceCommand ?? (_NewSequenceCommand = new MyCommand((obj) =>
        {
          ResetNetwork();
        }));
      }
    }

    private ICommand? _SaveSequenceCommand;
    public ICommand SaveSequenceCommand
    {
      get
      {
        // Overwrites CurrentFileName without showing a dialog; the can-execute predicate is false
        // while the name is null or the file no longer exists, because File.Exists returns false
        // for null.
        return _SaveSequenceCommand ?? (_SaveSequenceCommand = new MyCommand((obj) =>
        {
          SaveNetwork(CurrentFileName);
        },
        (obj) => File.Exists(CurrentFileName)));
      }
    }

    private ICommand? _SaveSequenceAsCommand;
    public ICommand SaveSequenceAsCommand
    {
      get
      {
        // Passes no path, so SaveNetwork always shows the save dialog and the chosen file becomes
        // the current one.
        return _SaveSequenceAsCommand ?? (_SaveSequenceAsCommand = new MyCommand((obj) =>
        {
          SaveNetwork();
        }));
      }
    }

    private ICommand? _LoadSequenceCommand;
    public ICommand LoadSequenceCommand
    {
      get
      {
        // Passes no path, so LoadSequence asks for the file through an open dialog.
        return _LoadSequenceCommand ?? (_LoadSequenceCommand = new MyCommand((obj) =>
        {
          LoadSequence();
        }));
      }
    }

    private ICommand? _OpenHelpCommand;
    public ICommand OpenHelpCommand
    {
      get
      {
        return _OpenHelpCommand ?? (_OpenHelpCommand = new MyCommand((obj) =>
        {
        }));
      }
    }

    /// <summary>
    /// Graph of nodes and connections shown in the editor; serialization and loading read and write
    /// its Nodes and Connections lists directly.
    /// </summary>
    public NetworkViewModel Network { get; } = new NetworkViewModel();
    /// <summary>
    /// Compiles the init, sequence and error code sections into an FCSequenceInC whenever
    /// CodeOutput reports a property change.
    /// </summary>
    private Sequencer _Sequencer = new Sequencer();

    public NodesBoxViewModel NodeList { get; } = new NodesBoxViewModel();

    public CodeOutputViewModel CodeOutput { get; } = new CodeOutputViewModel();

    /// <summary>
    /// Fixes the thread culture, hooks recompilation to CodeOutput changes, registers the palette
    /// node types, then loads the given XML, or a fresh network when loadElement is null. When
    /// loadElement is given, loadPath must name its file, because UpdateSequence may back up and
    /// overwrite that file.
    /// </summary>
    public MainViewModel(XElement? loadElement = null, string? loadPath = null)
    {
      // set en-GB as culture to avoid local separator issues (, vs .) on parsing doubles
      Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-GB");

      // Any property change on CodeOutput starts a full recompile of all three code sections, so a
      // single edit re-runs the whole sequencer rather than one section.
      CodeOutput.PropertyChanged += new PropertyChangedEventHandler((sender, args) =>
      {
        try
        {
          // The code array is passed in the fixed order init, sequence, error, and the sequencer
          // takes the sections by position.
          CurrentSequence = _Sequencer.CompileSequence(CodeOutput.SequenceVersion, CodeOutput.SequenceDescription, new string[] { CodeOutput.InitCode, CodeOutput.SequenceCode, CodeOutput.ErrorCode });

        }
        catch (Exception)
        {
          // Any compile exception is swallowed and represented as a null sequence instead of
          // reaching the view.
          CurrentSequence = null;
        }
        finally
        {
          // Placed in finally so the validity flag follows CurrentSequence whether compilation
          // succeeded or threw.
          IsSequenceValid = CurrentSequence != null;
        }
      });

      // init lists
      NodeList.AddNodeType(() => new ConstantInputNodeViewModel());
      NodeList.AddNodeType(() => new CurrentPositionInputNodeViewModel());
      NodeList.AddNodeType(() => new AnalogInputNodeViewModel());
      NodeList.AddNodeType(() => new DigitalInputsNodeViewModel());
      NodeList.AddNodeType(() => new DigitalInputSelectorNodeViewModel());
      NodeList.AddNodeType(() => new ConverterNodeViewModel());
      NodeList.AddNodeType(() => new ComparatorNodeViewModel());
      NodeList.AddNodeType(() => new SetRunTorqueNodeViewModel());
      NodeList.AddNodeType(() => new SetHoldingTorqueNodeViewModel());
      NodeList.AddNodeType(() => new SetAccelerationNodeViewModel());
      NodeList.AddNodeType(() => new SetDecelerationNodeViewModel());
      NodeList.AddNodeType(() => new DelayNodeViewModel());
      NodeList.AddNodeType(() => new GoToPositionNodeViewModel());
      NodeList.AddNodeType(() => new RotateNodeViewModel());
      NodeList.AddNodeType(() => new HomingInputNodeViewModel());
      NodeList.AddNodeType(() => new HomingStallNodeViewModel());
      NodeList.AddNodeType(() => new SetPositionToZeroNodeViewModel());
      NodeList.AddNodeType(() => new SetDigitalOutputsNodeViewModel());
      NodeList.AddNodeType(() => new ConditionNodeViewModel());
      NodeList.AddNodeType(() => new ReDoNodeViewModel());
      NodeList.AddNodeType(() => new ExitNodeViewModel());
      NodeList.AddNodeType(() => new NoteInputNodeViewModel());

      // Runs after the compile handler is attached and the palette is filled, so changes caused by
      // loading already go through the handler.
      LoadNetwork(loadElement, loadPath);
    }

    /// <summary>
    /// Returns the (node ID, port ID) pairs at the far end of every saved connection that touches
    /// the given port, scanning the XML Connections element instead of the live graph. A connection
    /// whose Output matches yields its Input end; otherwise one whose Input matches yields its
    /// Output end. Example: for a saved connection from output 7/2 to input 9/1, asking for (7, 2)
    /// returns [(9, 1)] and asking for (9, 1) returns [(7, 2)].
    /// </summary>
    private static List<KeyValuePair<uint, uint>> SearchOtherConnectionSide(XElement root, uint nodeId, uint portId)
    {
      List<KeyValuePair<uint, uint>> result = new List<KeyValuePair<uint, uint>>();
      foreach (var connection in root.Elements("Connections").Elements())
      {
        // Short-circuit evaluation parses the input-side numbers only after the output side has
        // matched; connections whose numbers fail to parse add nothing.
        if (uint.TryParse(connection.Element("Output")!.Element("Node")!.Value, out uint outputNode) &&
            uint.TryParse(connection.Element("Output")!.Element("Port")!.Value, out uint outputPort) &&
            outputNode == nodeId && outputPort == portId &&
            uint.TryParse(connection.Element("Input")!.Element("Node")!.Value, out uint inputNode) &&
            uint.TryParse(connection.Element("Input")!.Element("Port")!.Value, out uint inputPort)
          )
        {
          result.Add(new KeyValuePair<uint, uint>(inputNode, inputPort));
        }
        else if (uint.TryParse(connection.Element("Input")!.Element("Node")!.Value, out uint inputNode2) &&
                uint.TryParse(connection.Element("Input")!.Element("Port")!.Value, out uint inputPort2) &&
                inputNode2 == nodeId && inputPort2 == portId &&
                uint.TryParse(connection.Element("Output")!.Element("Node")!.Value, out uint outputNode2) &&
                uint.TryParse(connection.Element("Output")!.Element("Port")!.Value, out uint outputPort2)
            )
        {
          result.Add(new KeyValuePair<uint, uint>(outputNode2, outputPort2));
        }
      }
      return result;
    }

    /// <summary>
    /// Empties the graph and resets the file name, version and description, but creates no root
    /// nodes, which is why ResetNetwork calls it and then adds new ones.
    /// </summary>
    private void ClearNetwork()
    {
      CurrentFileName = null;
      Network.Nodes.Clear();
      Network.Connections.Clear();
      CodeOutput.SequenceVersion = new(0, 0, 0);
      CodeOutput.SequenceDescription = string.Empty;
    }

    /// <summary>
    /// Writes one element per node, named by the node's full type name so LoadNodes can find the
    /// type again by reflection. Root nodes keep only Name and Position. Every other node must be
    /// an FCEditorNodeViewModel because of the cast that reads its ID, and that ID is the one
    /// connections refer to.
    /// </summary>
    private void SerializeNodes(XElement root)
    {
      XElement xNodes = new XElement("Nodes");
      foreach (NodeViewModel? node in Network.Nodes.Items)
      {
        XElement xNode = new XElement(node.GetType().ToString());
        RootNodeViewModel? rootNode = node as RootNodeViewModel;
        if (rootNode is not null)
        {
          xNode.Add(new XAttribute("Name", rootNode.Name));
          // LoadNodes reads Position back by splitting it on a comma, which depends on the culture
          // fixed in the constructor.
          xNode.Add(new XAttribute("Position", rootNode.Position));
          xNodes.Add(xNode);
          continue;
        }

        xNode.Add(new XAttribute("ID", ((FCEditorNodeViewModel)node).ID));
        xNode.Add(new XAttribute("Name", node.Name));
        xNode.Add(new XAttribute("Position", node.Position));
        // A node is saved collapsed only when it is collapsed and none of its inputs has a
        // connection, so a node with wired inputs always reopens expanded.
        xNode.Add(new XAttribute("IsCollapsed", node.Inputs.Items.Where(input => input.Connections.Count > 0).Count() == 0 && node.IsCollapsed));

        XElement xInputs = new XElement("Inputs");
        foreach (NodeInputViewModel input in node.Inputs.Items)
        {
          // Only enumerated inputs are written; each keeps its ID and Identifier so LoadNodes can
          // find the port by Identifier and give it back the ID that connections use.
          if (input is IEnumeratedViewModel identifyableInput)
          {
            xInputs.Add(new XElement("Input", new XElement("ID", identifyableInput.ID), new XElement("Identifier", identifyableInput.Identifier)));
          }
        }
        xNode.Add(xInputs);

        XElement xOutputs = new XElement("Outputs");
        foreach (NodeOutputViewModel output in node.Outputs.Items)
        {
          // Typed outputs keep the default "Value" element with attributes, while enumerated
          // outputs replace it with an "Output" element holding ID and Identifier children;
          // LoadNodes tells the two apart by this element name.
          XElement xOutput = new XElement("Value");
          // The type checks run in order, so an output that fits more than one branch is written
          // by the first branch it fits.
          if (output is FCEditorOutputViewModel<ITypedExpression<int>> intOutput)
          {
            xOutput.Add(new XAttribute("ID", intOutput.ID));
            xOutput.Add(new XAttribute("Identifier", intOutput.Identifier));
            xOutput.Add(new XAttribute("Value", intOutput.CurrentValue.Value));
            xOutput.Add(new XAttribute("Name", intOutput.Name));
          }
          else if (output is FCEditorOutputViewModel<ITypedExpression<string>> stringOutput)
          {
            xOutput.Add(new XAttribute("ID", stringOutput.ID));
            xOutput.Add(new XAttribute("Identifier", stringOutput.Identifier));
            xOutput.Add(new XAttribute("Value", stringOutput.CurrentValue.Value));
            xOutput.Add(new XAttribute("Name", stringOutput.Name));
          }
          else if (output is IEnumeratedViewModel identifyableOutput)
          {
            xOutput = new XElement("Output", new XElement("ID", identifyableOutput.ID), new XElement("Identifier", identifyableOutput.Identifier));
          }
          else if (output is FCEditorInvisibleOutputViewModel<ITypedExpression<int>> intInvisibleOutput)
          {
            // Invisible outputs have no ID or Identifier here, so on load they can be matched by
            // Name only.
            xOutput.Add(new XAttribute("Value", intInvisibleOutput.CurrentValue.Value));
            xOutput.Add(new XAttribute("Name", intInvisibleOutput.Name));
          }
          else if (output is FCEditorInvisibleOutputViewModel<int> intValueOutput)
          {
            xOutput.Add(new XAttribute("Value", intValueOutput.CurrentValue));
            xOutput.Add(new XAttribute("Name", intValueOutput.Name));
          }
          else if (output is FCEditorInvisibleOutputViewModel<ITypedExpression<string>> stringInvisibleOutput)
          {
            xOutput.Add(new XAttribute("Value", stringInvisibleOutput.CurrentValue.Value));
            xOutput.Add(new XAttribute("Name", stringInvisibleOutput.Name));
          }
          xOutputs.Add(xOutput);
        }
        xNode.Add(xOutputs);
        xNodes.Add(xNode);
      }
      root.Add(xNodes);
    }

    /// <summary>
    /// Writes each connection's input and output ends as node ID plus port ID, the form
    /// LoadConnections and SearchOtherConnectionSide read back. Both ports must be
    /// IEnumeratedViewModel and their parents FCEditorNodeViewModel because of the casts, and a
    /// null end leaves its element empty.
    /// </summary>
    private void SerializeConnections(XElement root)
    {
      XElement xConnections = new XElement("Connections");
      foreach (ConnectionViewModel connection in Network.Connections.Items)
      {
        XElement xInput = new XElement("Input");
        if (connection.Input != null)
        {
          xInput.Add(new XElement("Node", ((FCEditorNodeViewModel)connection.Input.Parent).ID));
          xInput.Add(new XElement("Port", ((IEnumeratedViewModel)connection.Input).ID));
        }

        XElement xOutput = new XElement("Output");
        if (connection.Output != null)
        {
          xOutput.Add(new XElement("Node", ((FCEditorNodeViewModel)connection.Output.Parent).ID));
          xOutput.Add(new XElement("Port", ((IEnumeratedViewModel)connection.Output).ID));
        }

        XElement xConnection = new XElement(connection.GetType().ToString());
        xConnection.Add(xInput);
        xConnection.Add(xOutput);

        // Every property reported by TypeDescriptor is also added as a child element holding its
        // value; loading reads only the Input and Output children.
        foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(connection))
        {
          string name = property.Name;
          object? value = property.GetValue(connection);
          xConnection.Add(new XElement(name, value));
        }

        xConnections.Add(xConnection);
      }
      root.Add(xConnections);
    }

    /// <summary>
    /// Migrates a loaded XML tree to SEQUENCE_EDITOR_VERSION, saves it over filePath and reloads it
    /// into the caller's variable through the ref parameter. A file that is already current returns
    /// before anything is written.
    /// </summary>
    private void UpdateSequence(ref XElement root, string filePath)
    {
      // A root that lacks either EditorVersion or SequenceVersion keeps 0.0 and is treated as the
      // oldest format.
      Version fileVersion = new(0, 0);
      if (root.Attributes().Where(attr => attr.Name == "EditorVersion").Count() > 0)
      {
        if (root.Attributes().Where(attr => attr.Name == "SequenceVersion").Count() > 0)
        {
          fileVersion = Version.Parse(root.Attribute("EditorVersion")!.Value);
        }
      }

      // LoadSequence catches this NotSupportedException separately and shows its message under its
      // own title.
      if (fileVersion > SEQUENCE_EDITOR_VERSION)
      {
        throw new NotSupportedException("This sequence was generated by an newer version of KannMOTION Manager and can't be loaded into the sequencer.\n\nPlease update the KannMOTION Manager.");
      }
      else if (fileVersion < SEQUENCE_EDITOR_VERSION)
      {
        // Answering No still migrates and overwrites the file; only the backup copy is skipped.
        MessageBoxResult result = MessageBox.Show("This sequence was generated by an older version of KannMOTION Manager.\n\nSequence has to be updated to the current version before loading. This can lead to unexpected behaviour.\nPlease check Sequence before using with device.\n\nDo you want to generate a backup file?", "Sequence update", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
        if (result == MessageBoxResult.Yes)
        {
          // Example: dir\a.seq is copied to dir\a_backup.seq, replacing any backup already there.
          string backupPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "_backup" + Path.GetExtension(filePath));
          File.Copy(filePath, backupPath, true);
        }
      }
      else
      {
        return;
      }

      // update to 1.0
      if (fileVersion < new Version(1, 0))
      {
        // Files older than 1.0 keep Version and Description on the root; these move to
        // SequenceVersion, with the third part forced to 0, and SequenceDescription. Example:
        // Version "2.3.7" becomes SequenceVersion 2.3.0.
        Version sequenceVersion = new(0, 0, 0);
        string description = string.Empty;

        XAttribute? versionAttribute = root.Attribute("Version");
        if (versionAttribute != null)
        {
          sequenceVersion = Version.Parse(versionAttribute.Value);
          sequenceVersion = new(sequenceVersion.Major, sequenceVersion.Minor, 0);
          versionAttribute.Remove();
        }

        XAttribute? descriptionAttribute = root.Attribute("Description");
        if (descriptionAttribute != null)
        {
          description = descriptionAttribute.Value;
          descriptionAttribute.Remove();
        }

        // Stamped 1.0 here, while the next block still tests the fileVersion read earlier, so
        // these files go on through the 1.1 step as well.
        root.Add(new XAttribute("EditorVersion", new Version(1, 0)));
        root.Add(new XAttribute("SequenceVersion", sequenceVersion));
        root.Add(new XAttribute("SequenceDescription", description));
      }

      // Applies to both 0.x and 1.0 files. It renames the analog input outputs and multiplies by
      // 1000 the constants and converter limits tied to them, directly or through a comparator,
      // then stamps the file 1.1.
      if (fileVersion <= new Version(1, 0))
      {
        // search converter or comparator nodes with analog inputs
        List<KeyValuePair<uint, uint>> analogNodePorts = new List<KeyValuePair<uint, uint>>();
        // Both lists hold (node ID, port ID) pairs: analogNodePorts the analog outputs, and
        // connectedNodeInputs the far ends reached from them. The latter works as a worklist whose
        // entries are removed once handled, so no value is multiplied twice.
        List<KeyValuePair<uint, uint>> connectedNodeInputs = new List<KeyValuePair<uint, uint>>();
        if (root.Element("Nodes") != null)
        {
          foreach (XElement node in root.Elements("Nodes").Elements())
          {
            // Node elements are recognised by the full type name SerializeNodes wrote; an element
            // without an ID attribute throws here.
            if (node.Name == typeof(AnalogInputNodeViewModel).ToString() && uint.TryParse(node.Attribute("ID")!.Value, out uint nodeId))
            {
              foreach (var port in node.Elements())
              {
                XElement? output = port.Element("Value");
                if (output != null && uint.TryParse(output.Attribute("ID")!.Value, out uint portID))
                {
                  // Each analog output Value element gets the new name and its port is remembered
                  // for the connection search.
                  output.SetAttributeValue("Name", "Out [mV] / [0.01mA]");
                  analogNodePorts.Add(new KeyValuePair<uint, uint>(nodeId, portID));
                }
              }
            }
          }

          // hack: search node connected to analog input node. not sure how to do this the "normal" way with serialized data
          if (analogNodePorts.Count > 0)
          {
            foreach (var analogNodePort in analogNodePorts)
            {
              // Gathers every port wired to any analog output.
              connectedNodeInputs.AddRange(SearchOtherConnectionSide(root, analogNodePort.Key, analogNodePort.Value));
            }

            foreach (XElement node in root.Elements("Nodes").Elements())
            {
              // A converter whose first Input is wired to an analog output has each Value output
              // whose Name contains "Input" multiplied by 1000, for example a limit of 5 becomes
              // 5000, and its pair leaves the worklist once a value is changed.
              if (node.Name == typeof(ConverterNodeViewModel).ToString() && uint.TryParse(node.Attribute("ID")!.Value, out uint nodeId))
              {
                // search input
                XElement? inputs = node.Element("Inputs");
                if (inputs != null)
                {
                  XElement? input = inputs.Element("Input");
                  if (input != null)
                  {
                    XElement? idElement = input.Element("ID");
                    if (idElement != null && uint.TryParse(idElement.Value, out uint portId) && connectedNodeInputs.Contains(new KeyValuePair<uint, uint>(nodeId, portId)))
                    {
                      // search outputs
                      XElement? outputs = node.Element("Outputs");
                      if (outputs != null)
                      {
                        foreach (XElement output in outputs.Elements())
                        {
                          if (output.Name == "Value")
                          {
                            XAttribute? name = output.Attribute("Name");
                            if (name != null && name.Value.Contains("Input"))
                            {
                              XAttribute? valueAttribute = output.Attribute("Value");
                              // A value that does not parse as an int is left as it is, and the
                              // pair then stays in the list.
                              if (valueAttribute != null && int.TryParse(valueAttribute.Value, out int value))
                              {
                                valueAttribute.Value = (value * 1000).ToString();
                                connectedNodeInputs.Remove(new KeyValuePair<uint, uint>(nodeId, portId));
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
              else if (node.Name == typeof(ComparatorNodeViewModel).ToString() && uint.TryParse(node.Attribute("ID")!.Value, out uint nodeId2))
              {
                // search input
                XElement? inputs = node.Element("Inputs");
                // For a comparator whose first input has Identifier "Input" and is wired to an
                // analog output, that pair is dropped and the ports wired to its other inputs are
                // added instead, so the constants compared against the analog value are multiplied
                // in the final pass.
                if (inputs != null)
                {
                  XElement? input = inputs.Element("Input");
                  if (input != null)
                  {
                    XElement? idElement = input.Element("ID");
                    if (idElement != null && uint.TryParse(idElement.Value, out uint portId) && connectedNodeInputs.Contains(new KeyValuePair<uint, uint>(nodeId2, portId)))
                    {
                      if (input.Element("Identifier") != null && input.Element("Identifier")!.Value == "Input")
                      {
                        foreach (XElement xInput in inputs.Elements("Input"))
                        {
                          if (uint.TryParse(xInput.Element("ID")!.Value, out uint portId2) && portId2 != portId)
                          {
                            connectedNodeInputs.Remove(new KeyValuePair<uint, uint>(nodeId2, portId));

                            //  check other input
                            if (uint.TryParse(xInput.Element("ID")!.Value, out uint portId3) && portId3 != portId)
                            {
                              // check connections
                              connectedNodeInputs.AddRange(SearchOtherConnectionSide(root, nodeId2, portId3));
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }

            // Final pass: a remaining pair that matches a constant input node's output has its
            // Value multiplied by 1000, for example 12 becomes 12000, and is removed so it changes
            // only once.
            if (connectedNodeInputs.Count > 0)
            {
              foreach (XElement node in root.Elements("Nodes").Elements())
              {
                if (node.Name == typeof(ConstantInputNodeViewModel).ToString())
                {
                  // search outputs
                  // should only ever have one output
                  XAttribute? idElement = node.Attribute("ID");
                  if (idElement != null && uint.TryParse(idElement.Value, out uint nodeId))
                  {
                    // Only the first Value output is examined, the one a constant node is expected
                    // to carry.
                    XElement? output = node.Element("Outputs")?.Element("Value");
                    if (output != null)
                    {
                      XAttribute? portIdElement = output.Attribute("ID");
                      if (portIdElement != null && uint.TryParse(portIdElement.Value, out uint portId))
                      {
                        KeyValuePair<uint, uint> nodeIdToLookUp = new KeyValuePair<uint, uint>(nodeId, portId);
                        if (connectedNodeInputs.Contains(nodeIdToLookUp))
                        {
                          connectedNodeInputs.Remove(nodeIdToLookUp);
                          if (int.TryParse(output.Attribute("Value")?.Value, out int value))
                          {
                            output.Attribute("Value")!.SetValue(value * 1000);
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }

        // Stamped only after the 1.1 changes, so a 1.0 file that skipped the earlier block also
        // ends up at 1.1.
        root.Attribute("EditorVersion")!.Value = new Version(1, 1).ToString();
      }

      // The migrated tree is written over the source file and read back, so loading continues from
      // exactly what was saved.
      root.Save(filePath);
      root = XElement.Load(filePath);
    }

    /// <summary>
    /// Copies SequenceVersion and SequenceDescription into CodeOutput; a null root yields an empty
    /// attribute list and changes nothing, and a malformed version string throws up to
    /// LoadSequence.
    /// </summary>
    private void LoadCommonInformations(XElement? root)
    {
      foreach (var attr in root?.Attributes() ?? new XElement("NULL").Attributes())
      {
        if (attr.Name == "SequenceVersion")
        {
          CodeOutput.SequenceVersion = Version.Parse(attr.Value);

        }
        else if (attr.Name == "SequenceDescription")
        {
          CodeOutput.SequenceDescription = attr.Value;
        }
      }
    }

    private void LoadNodes(XElement? root)
    {
      // A null root or missing Nodes element gives an empty placeholder, so no node is added and
      // both optional root nodes are then removed below.
      XElement? xNodes = root?.Element("Nodes") ?? new XElement("NULL");
      bool xInit = false, xError = false;
      foreach (XElement xNode in xNodes.Elements())
      {
        Assembly assembly = Assembly.GetExecutingAssembly();
        // The type is looked up first by full name, then by short class name, then by short name
        // with "DigitalInputNodeViewModel" replaced by "DigitalInputsNodeViewModel", so elements
        // from another namespace or under that name still resolve.
        Type? nodeType = assembly.GetType(xNode.Name.ToString()) ?? assembly.GetTypes().Where(type => type.Name == xNode.Name.ToString().Split('.').LastOrDefault()).FirstOrDefault()
          ?? assembly.GetTypes().Where(type => type.Name == xNode.Name.ToString().Replace("DigitalInputNodeViewModel", "DigitalInputsNodeViewModel").Split('.').LastOrDefault()).FirstOrDefault();
        // A node whose type is not found and whose name contains "HomingNodeViewModel" is reported
        // and skipped; other unresolved names go on to Activator.CreateInstance.
        if (nodeType == null && xNode.Name.ToString().Contains("HomingNodeViewModel"))
        {
          MessageBox.Show("The selected sequence contains an old homing node and can't be loaded with this version of the application.", "Loading error", MessageBoxButton.OK, MessageBoxImage.Stop);
          continue;
        }

        // Root entries create no nodes; they only move the root nodes ResetNetwork already made
        // and record whether Initialization and Error were present.
        if (nodeType == typeof(RootNodeViewModel))
        {
          string nodeName = xNode.Attribute("Name")!.Value;
          XAttribute? position = xNode.Attribute("Position");
          if (nodeName == INITIALIZATION)
          {
            xInit = true;
            if (position != null)
            {
              // Position text is split on the comma into x and y and parsed with the thread
              // culture set in the constructor.
              string[] cordinates = position.Value.Split(',');
              InitNode.Position = new Point(double.Parse(cordinates[0]), double.Parse(cordinates[1]));
            }
          }
          else if (nodeName == SEQUENCE)
          {
            if (position != null)
            {
              string[] cordinates = position.Value.Split(',');
              SequenceNode.Position = new Point(double.Parse(cordinates[0]), double.Parse(cordinates[1]));
            }
          }
          else if (nodeName == ERROR)
          {
            xError = true;
            if (position != null && ErrorNode != null)
            {
              string[] cordinates = position.Value.Split(',');
              ErrorNode.Position = new Point(double.Parse(cordinates[0]), double.Parse(cordinates[1]));
            }
          }
          continue;
        }

        // Each node is first built with its default ports, then the saved IDs and values are laid
        // onto those ports, so the node type needs a parameterless constructor.
        FCEditorNodeViewModel temp = Activator.CreateInstance(nodeType) as FCEditorNodeViewModel;

        foreach (XAttribute attr in xNode!.Attributes())
        {
          if (attr.Name == "ID")
          {
            // The node ID has to be restored here because LoadConnections finds nodes by it.
            temp.ID = uint.Parse(attr.Value);
          }
          else if (attr.Name == "Name")
          {
            temp.Name = attr.Value;
          }
          else if (attr.Name == "IsCollapsed")
          {
            temp.IsCollapsed = bool.Parse(attr.Value);
          }
          else if (attr.Name == "Position")
          {
            string[] cordinates = attr.Value.Split(',');
            temp.Position = new Point(double.Parse(cordinates[0]), double.Parse(cordinates[1]));
          }
        }


        foreach (XElement xPortCollection in xNode.Elements())
        {
          if (xPortCollection.Name == "Inputs")
          {
            foreach (XElement xInput in xPortCollection.Elements())
            {
              // The port is found by Identifier and given the saved ID; an Identifier with no
              // matching port makes First throw and aborts the load.
              if (xInput.Name == "Input")
              {
                ((IEnumeratedViewModel)(temp.Inputs.Items.Where(x => x is IEnumeratedViewModel && ((IEnumeratedViewModel)x).Identifier == xInput.Element("Identifier")!.Value).First())).ID = uint.Parse(xInput.Element("ID")!.Value);
              }
            }
          }
          else if (xPortCollection.Name == "Outputs")
          {
            foreach (XElement xOutput in xPortCollection.Elements())
            {
              if (xOutput.Name == "Output")
              {
                ((IEnumeratedViewModel)(temp.Outputs.Items.Where(x => x is IEnumeratedViewModel && ((IEnumeratedViewModel)x).Identifier == xOutput.Element("Identifier")!.Value).First())).ID = uint.Parse(xOutput.Element("ID")!.Value);
              }
              else if (xOutput.Name == "Value")
              {
                // Value outputs are matched by their saved Name. An empty Name maps to the output
                // named "Out" when exactly one exists, and four edge names map to the current
                // limit names. An output with no match is skipped.
                NodeOutputViewModel? output = null;
                if (temp.Outputs.Items.Where(x => x.Name == xOutput.Attribute("Name")!.Value).Count() >= 1)
                {
                  output = temp.Outputs.Items.Where(x => x.Name == xOutput.Attribute("Name")!.Value).First();
                }
                else if (string.IsNullOrEmpty(xOutput.Attribute("Name")!.Value))
                {
                  if (temp.Outputs.Items.Where(x => x.Name == "Out").Count() == 1)
                    output = temp.Outputs.Items.Where(x => x.Name == "Out").First();
                }
                else
                {
                  switch (xOutput.Attribute("Name")!.Value)
                  {
                    case "Input Lower Edge":
                      output = temp.Outputs.Items.Where(x => x.Name == "Lower Input Limit").FirstOrDefault();
                      break;
                    case "Input Higher Edge":
                      output = temp.Outputs.Items.Where(x => x.Name == "Higher Input Limit").FirstOrDefault();
                      break;
                    case "Output Lower Edge":
                      output = temp.Outputs.Items.Where(x => x.Name == "Lower Output Limit").FirstOrDefault();
                      break;
                    case "Output Higher Edge":
                      output = temp.Outputs.Items.Where(x => x.Name == "Higher Output Limit").FirstOrDefault();
                      break;
                  }
                }

                if (output != null)
                {
                  // The saved value goes through whichever editor interface the port's editor
                  // implements; int.Parse throws when an int editor's value is not numeric.
                  if (output is IEnumeratedViewModel outputNode) outputNode.ID = uint.Parse(xOutput.Attribute("ID")!.Value);
                  if (output.Editor is IIntEditor intEditor) intEditor.SetValue(int.Parse(xOutput.Attribute("Value")!.Value));
                  if (output.Editor is IStringEditor stringEditor) stringEditor.SetValue(xOutput.Attribute("Value")!.Value);
                }
              }
            }
          }
        }

        // The node is added only after all its ports are set, so it never sits in the graph with
        // default IDs.
        Network.Nodes.Add(temp);
      }

      // A file without an Initialization or Error root entry loses that root node from the graph,
      // and its property becomes null.
      if (!xInit)
      {
        Network.Nodes.Remove(InitNode);
        InitNode = null;
      }
      if (!xError)
      {
        Network.Nodes.Remove(ErrorNode);
        ErrorNode = null;
      }
    }

    /// <summary>
    /// Rebuilds each saved connection by finding the node and then the port with the stored IDs, so
    /// it must run after ResetNetwork and LoadNodes have given every node and port its ID. A
    /// missing node or port makes First throw, which LoadSequence reports as a loading error.
    /// </summary>
    private void LoadConnections(XElement? root)
    {
      XElement? xConnections = root?.Element("Connections") ?? new XElement("NULL");
      foreach (var connection in xConnections.Elements())
      {
        NodeInputViewModel input = Network.Nodes.Items.Where(
          node => ((FCEditorNodeViewModel)node).ID == uint.Parse(connection.Element("Input")!.Element("Node")!.Value)
          ).First().Inputs.Items.Where(
            port => port is IEnumeratedViewModel && ((IEnumeratedViewModel)port).ID == uint.Parse(connection.Element("Input")!.Element("Port")!.Value)
            ).First();

        NodeOutputViewModel output = Network.Nodes.Items.Where(
          node => ((FCEditorNodeViewModel)node).ID == uint.Parse(connection.Element("Output")!.Element("Node")!.Value)
          ).First().Outputs.Items.Where(
            port => port is IEnumeratedViewModel && ((IEnumeratedViewModel)port).ID == uint.Parse(connection.Element("Output")!.Element("Port")!.Value)
            ).First();

        // The network's connection factory builds the connection view model from the two ports
        // found; the factory is assumed to be set.
        ConnectionViewModel connectionTemp = Network.ConnectionFactory!(input, output);

        Network.Connections.Add(connectionTemp);
      }
    }

    /// <summary>
    /// Always resets first so the root nodes exist before loading moves them. Then comes migration,
    /// which may replace loadElement, then the common data and nodes, and connections last because
    /// they refer to node and port IDs.
    /// </summary>
    private void LoadNetwork(XElement? loadElement, string? loadPath)
    {
      if (loadElement == null)
      {
        ResetNetwork();
        return;
      }

      ResetNetwork();

      // loadPath is required whenever loadElement is given, because migration may copy and
      // overwrite that file.
      UpdateSequence(ref loadElement, loadPath!);

      LoadCommonInformations(loadElement);
      LoadNodes(loadElement);
      LoadConnections(loadElement);
    }

    /// <summary>
    /// Gives the Sequence and Initialization root nodes fixed IDs 0 and 1 for both node and input
    /// port, so saved connections that target those IDs resolve to these roots.
    /// </summary>
    public void ResetNetwork()
    {
      ClearNetwork();

      SequenceNode = new RootNodeViewModel { Name = SEQUENCE, CanBeRemovedByUser = false, Position = new Point(20, 250), ID = 0 };
      ((FCEditorListInputViewModel<IStatement>)SequenceNode.Inputs.Items.First()).ID = 0;
      Network.Nodes.Add(SequenceNode);
      // Each change to the Sequence node's flow list rebuilds a SequenceStatement from all its
      // current items and binds it into CodeOutput.Sequence; the Initialization node below feeds
      // CodeOutput.Init the same way.
      SequenceNode.FlowOut.Values.Connect().Select(_ => new SequenceStatement(SequenceNode.FlowOut.Values.Items)).BindTo(this, vm => vm.CodeOutput.Sequence);

      InitNode = new RootNodeViewModel { Name = INITIALIZATION, CanBeRemovedByUser = false, Position = new Point(20, 100), ID = 1 };
      ((FCEditorListInputViewModel<IStatement>)InitNode.Inputs.Items.First()).ID = 1;
      Network.Nodes.Add(InitNode);
      InitNode.FlowOut.Values.Connect().Select(_ => new SequenceStatement(InitNode.FlowOut.Values.Items)).BindTo(this, vm => vm.CodeOutput.Init);
    }

    /// <summary>
    /// Builds the complete XML tree first, then writes it to filePath, or to the file chosen in a
    /// dialog when filePath is null or empty; cancelling the dialog writes nothing and keeps
    /// CurrentFileName.
    /// </summary>
    public void SaveNetwork(string? filePath = null)
    {
      XElement root = new XElement("Network");

      root.Add(new XAttribute("EditorVersion", SEQUENCE_EDITOR_VERSION));
      root.Add(new XAttribute("SequenceVersion", CodeOutput.SequenceVersion));
      root.Add(new XAttribute("SequenceDescription", CodeOutput.SequenceDescription));

      SerializeNodes(root);
      SerializeConnections(root);

      SaveFileDialog saveFileDialog = new SaveFileDialog();
      saveFileDialog.Filter = "Sequences (*.seq)|*.seq";

      // Short-circuit evaluation shows the dialog only when no path was given.
      if (!string.IsNullOrEmpty(filePath) || saveFileDialog.ShowDialog()!.Value)
      {
        // FileMode.Create replaces any existing file, truncating it before the tree is written.
        using (var stream = new FileStream(filePath ?? saveFileDialog.FileName, FileMode.Create))
        {
          root.Save(stream);
        }
        CurrentFileName = filePath ?? saveFileDialog.FileName;
      }
    }

    /// <summary>
    /// Loads the given path or the file chosen in a dialog. On any exception a message box appears
    /// and CurrentFileName keeps its old value, though by then the graph may already be reset or
    /// partly rebuilt.
    /// </summary>
    public void LoadSequence(string? filePath = null)
    {
      if (filePath != null)
      {
        try
        {
          XElement xRoot = XElement.Load(filePath);
          LoadNetwork(xRoot, filePath);
          CurrentFileName = filePath;
        }
        catch (NotSupportedException ex)
        {
          // Version rejections from UpdateSequence get their own title, and every other exception
          // is shown as a loading error.
          MessageBox.Show(ex.Message, "Version not supported", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message, "Loading error", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
        }
      }
      else
      {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        openFileDialog.Filter = "Sequences (*.seq)|*.seq";
        // Cancelling the dialog leaves the current network and file name unchanged.
        if (openFileDialog.ShowDialog()!.Value)
        {
          try
          {
            XElement xRoot = XElement.Load(openFileDialog.FileName);
            LoadNetwork(xRoot, openFileDialog.FileName);
            CurrentFileName = openFileDialog.FileName;
          }
          catch (NotSupportedException ex)
          {
            MessageBox.Show(ex.Message, "Version not supported", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message, "Loading error", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
          }
        }
      }
    }

  }
}
