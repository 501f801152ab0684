/*
 * Backs the C-editor sequence page. It holds the AvalonEdit document being edited, loads and saves
 * `.c` files, and sends a sequence to the selected device. Loaded files that lack the expected
 * includes or markers get the template's header lines put in front of them. Commands are built
 * lazily on first access, and the program/delete commands are enabled only for a selected device
 * with the Sequencer feature. Programming runs `Core.ProgramSequence` on a background task while a
 * modal progress window blocks the UI. Mediator messages keep the editor's visibility in step with
 * the chosen editor and raise the reload event while the page is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Zalretec.FCEditor.Models.Sequencer;
using Zalretec.KM.Framework.Sequencer;
using Zalretec.KMAPI.HAL;
using Zalretec.KMM.Model;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Exceptions;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Properties;
using Zalretec.KMM.UI.WPF.Views;
using ICSharpCode.AvalonEdit.Highlighting;
using ProgressWindowProject;

namespace Zalretec.KMM.UI.WPF.ViewModels.PageViewModels
{
    public class SequenceViewModel : BaseViewModel, IPageViewModel
    {
        #region Fields

        /// <summary>
        /// Replaced with a new instance on each successful load rather than edited in place; save
        /// and C-editor programming read its `Text`.
        /// </summary>
        private ICSharpCode.AvalonEdit.Document.TextDocument _Document;
        /// <summary>
        /// Null means no save target, so Save is disabled and Save As shows a dialog. It is set
        /// only when a file is picked in the open dialog, and cleared after loading the template or
        /// the last sequence.
        /// </summary>
        private string _CurrentFilePath;
        /// <summary>
        /// The initial value comes from the saved editor choice; afterwards only the
        /// `SequenceEditorChanged` subscription in the constructor changes it.
        /// </summary>
        private Visibility _CEditorVisibility = (Settings.Default.SelectedSequenceEditor == SequenceEditor.CEditor) ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Set by `Activated`/`Deactivated`; it gates whether a selection change raises
        /// `ReloadCurrentSequence_EventHandler`.
        /// </summary>
        private bool _IsActive;

        private ICommand _ChangeToFcEditorCommand;

        private ICommand _ProgramSequenceCommand;
        private ICommand _DeleteSequenceCommand;
        private ICommand _NewCFileCommand;
        private ICommand _SaveCFileCommand;
        private ICommand _SaveCFileAsCommand;
        private ICommand _LoadSequenceCommand;
        private ICommand _LoadLastSequenceCommand;
        private ICommand _OpenSequenceCEditorHelpCommand;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Path to the last program sequence
        /// </summary>
        private string LastSequencePath => StorePath + @"GCC\src\Sequence.c";

        /// <summary>
        /// Path to the Sequence C-Template
        /// </summary>
        private string SequenceTemplatePath => StorePath + @"GCC\src\SequenceTemplateC.c";

        /// <summary>
        /// Visibility of C-Editor elements.
        /// Used to show/hide C-Editor in MainWindow.
        /// </summary>
        public Visibility CEditorVisibility { get => _CEditorVisibility; set => SetProperty(ref _CEditorVisibility, value); }

        /// <summary>
        /// C-Code Content used in TextEditor
        /// </summary>
        public ICSharpCode.AvalonEdit.Document.TextDocument Document { get => _Document; set => SetProperty(ref _Document, value); }

        /// <summary>
        /// Current path to a C-File of a sequence
        /// </summary>
        public string CurrentFilePath { get => _CurrentFilePath; set => SetProperty(ref _CurrentFilePath, value); }

        #endregion Properties

        /// <summary>
        /// Change to FCEditor Command
        /// </summary>
        public ICommand ChangeToFcEditorCommand
        {
            // Stores the flow-chart editor as the saved choice and broadcasts it; this view
            // model's own subscription then receives a non-CEditor value and collapses the C
            // editor.
            get => _ChangeToFcEditorCommand ?? (_ChangeToFcEditorCommand = new RelayCommand(obj =>
            {
                Settings.Default.SelectedSequenceEditor = SequenceEditor.FlowChartEditor;
                Mediator.Notify(MediatorToken.SequenceEditorChanged, SequenceEditor.FlowChartEditor);
            }));
        }

        /// <summary>
        /// Download Sequence Command
        /// </summary>
        public ICommand ProgramSequenceCommand
        {
            // The command parameter picks the source: an `FCSequenceInC` from the flow-chart
            // editor is programmed as separate functions, and anything else (including null)
            // programs the whole C-editor document.
            get => _ProgramSequenceCommand
                ?? (_ProgramSequenceCommand = new RelayCommand(
                    (obj) =>
                    {
                        // The three function bodies of the passed object are rewritten in place,
                        // so the caller's object keeps these changes after programming.
                        if (obj is FCSequenceInC fcSequence)
                        {
                            // On axis-control devices, commented-out speed calls are enabled by
                            // dropping the `// ` prefix. For example, `//
                            // stAppCSPS.SPSCallFunctions.DrvSetMaxSpeed(500);` becomes
                            // `stAppCSPS.SPSCallFunctions.DrvSetMaxSpeed(500);`. On other devices
                            // the calls stay commented out.
                            if (((IDevice)SelectedElement).SupportedFeatures.HasFlag(FeaturesEnum.AxisControl))
                            {
                                fcSequence.UserFunctionOne = fcSequence.UserFunctionOne.Replace(@"// stAppCSPS.SPSCallFunctions.DrvSetMaxSpeed(", @"stAppCSPS.SPSCallFunctions.DrvSetMaxSpeed(");
                                fcSequence.UserFunctionTwo = fcSequence.UserFunctionTwo.Replace(@"// stAppCSPS.SPSCallFunctions.DrvSetMaxSpeed(", @"stAppCSPS.SPSCallFunctions.DrvSetMaxSpeed(");
                                fcSequence.ErrorFunction = fcSequence.ErrorFunction.Replace(@"// stAppCSPS.SPSCallFunctions.DrvSetMaxSpeed(", @"stAppCSPS.SPSCallFunctions.DrvSetMaxSpeed(");
                            }

                            if (((IDevice)SelectedElement).SequenceSnippets != null)
                            {
                                // The placeholder is only handled if at least one of the three
                                // functions contains it; if any does, all three are replaced
                                // together.
                                if (fcSequence.UserFunctionOne.Contains(@"$SNIPPET_ANALOGINPUTVALUE") || fcSequence.UserFunctionTwo.Contains(@"$SNIPPET_ANALOGINPUTVALUE") || fcSequence.ErrorFunction.Contains(@"$SNIPPET_ANALOGINPUTVALUE"))
                                {
                                    // When the device's analog snippet is null, nothing is
                                    // replaced, and the placeholder reaches `ProgramSequence`
                                    // unchanged.
                                    if (((IDevice)SelectedElement).SequenceSnippets.AnalogInputValue != null)
                                    {
                                        if (((IDevice)SelectedElement).SequenceSnippets.AnalogInputValue != string.Empty)
                                        {
                                            // A non-empty device snippet is put in place of every
                                            // occurrence of the placeholder in all three
                                            // functions.
                                            fcSequence.UserFunctionOne = fcSequence.UserFunctionOne.Replace(@"$SNIPPET_ANALOGINPUTVALUE", ((IDevice)SelectedElement).SequenceSnippets.AnalogInputValue);
                                            fcSequence.UserFunctionTwo = fcSequence.UserFunctionTwo.Replace(@"$SNIPPET_ANALOGINPUTVALUE", ((IDevice)SelectedElement).SequenceSnippets.AnalogInputValue);
                                            fcSequence.ErrorFunction = fcSequence.ErrorFunction.Replace(@"$SNIPPET_ANALOGINPUTVALUE", ((IDevice)SelectedElement).SequenceSnippets.AnalogInputValue);
                                        }
                                        else
                                        {
                                            // An empty snippet puts a visible marker in place of
                                            // the placeholder and warns the user, but programming
                                            // still goes ahead with the marker in the code.
                                            string snippetReplacement = "<REPLACE THIS MANUALLY>";
                                            fcSequence.UserFunctionOne = fcSequence.UserFunctionOne.Replace(@"$SNIPPET_ANALOGINPUTVALUE", snippetReplacement);
                                            fcSequence.UserFunctionTwo = fcSequence.UserFunctionTwo.Replace(@"$SNIPPET_ANALOGINPUTVALUE", snippetReplacement);
                                            fcSequence.ErrorFunction = fcSequence.ErrorFunction.Replace(@"$SNIPPET_ANALOGINPUTVALUE", snippetReplacement);
                                            MyMessageBox.Show(
                                            "No analog input value snippet available.\n\n Load last sequence in C-Editor and replace manually at <REPLACE THIS MANUALLY>.",
                                            "Missing snippet",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Warning);
                                        }
                                    }
                                }
                            }

                            // Only the function fields are copied into the object sent to the
                            // device; `CFileString` is left unset in this branch.
                            ProgramSequence(new SequenceInC()
                            {
                                Version = fcSequence.Version,
                                Description = fcSequence.Description,
                                UserFunctionOne = fcSequence.UserFunctionOne,
                                UserFunctionTwo = fcSequence.UserFunctionTwo,
                                ErrorFunction = fcSequence.ErrorFunction,
                            });
                        }
                        else
                        {
                            // The C-editor path sends the whole document text as one string, with
                            // no snippet or speed-call rewriting.
                            ProgramSequence(new SequenceInC()
                            {
                                CFileString = Document.Text,
                            });
                        }
                    },
                    (obj) =>
                    {
                        // A null selection disables the command, and otherwise the device must
                        // report the Sequencer feature flag.
                        var selectedDevice = (IDevice)SelectedElement;
                        if (selectedDevice == null)
                            return false;
                        return selectedDevice.SupportedFeatures.HasFlag(FeaturesEnum.Sequencer);
                    }
                    ));
        }

        /// <summary>
        /// Delete Sequence Command
        /// </summary>
        public ICommand DeleteSequenceCommand
        {
            get => _DeleteSequenceCommand
                ?? (_DeleteSequenceCommand = new RelayCommand(
                    (obj) =>
                    {
                        // Update timers are paused around the delete and restarted after it; an
                        // exception from `DeleteSequence` propagates before `StartUpdateTimers` is
                        // reached.
                        StopUpdateTimers();
                        Core.DeleteSequence((IDevice)SelectedElement);
                        if (SelectedElement is IVisualControllerBoard visualControllerBoard)
                        {
                            // Clears the memory-usage value that `ProgramSequence` sets on the
                            // board after a successful download.
                            visualControllerBoard.SequenceMemoryUsage = null;
                        }
                        StartUpdateTimers();
                    },
                    (obj) =>
                    {
                        // Same enabling rule as programming: a device must be selected and must
                        // support the Sequencer feature.
                        var selectedDevice = (IDevice)SelectedElement;
                        if (selectedDevice == null)
                            return false;
                        return selectedDevice.SupportedFeatures.HasFlag(FeaturesEnum.Sequencer);
                    }
                    ));
        }

        /// <summary>
        /// Raised by `OnSelectedDeviceChanged` with null sender and args, and only while the page
        /// is active.
        /// </summary>
        public event EventHandler ReloadCurrentSequence_EventHandler;

        /// <summary>
        /// Create new sequence C-File
        /// </summary>
        public ICommand NewCFileCommand
        {
            get => _NewCFileCommand
                ?? (_NewCFileCommand = new RelayCommand(
                    (obj) =>
                    {
                        // If the template file is missing, `LoadSequence` returns silently and the
                        // previous document stays. `CurrentFilePath` is cleared afterwards so Save
                        // cannot write back over the template.
                        LoadSequence(SequenceTemplatePath);
                        CurrentFilePath = null;
                    }
                    ));
        }

        /// <summary>
        /// Save sequence C-File
        /// </summary>
        public ICommand SaveCFileCommand
        {
            get => _SaveCFileCommand
                ?? (_SaveCFileCommand = new RelayCommand(
                (obj) =>
                {
                    // Writes to the current path without a dialog; the can-execute check below
                    // guarantees that path is set and already exists.
                    SaveSequence(CurrentFilePath);
                }
                , (obj) => { return !string.IsNullOrEmpty(CurrentFilePath) && System.IO.File.Exists(CurrentFilePath); }
                ));
        }

        /// <summary>
        /// Save sequence C-File as
        /// </summary>
        public ICommand SaveCFileAsCommand
        {
            get => _SaveCFileAsCommand
                ?? (_SaveCFileAsCommand = new RelayCommand(
                (obj) =>
                {
                    // Passing no path makes `SaveSequence` show the save dialog. The chosen path
                    // is not stored in `CurrentFilePath`, so Save stays tied to the last opened
                    // file.
                    SaveSequence();
                }
                ));
        }

        /// <summary>
        /// Load C-File of a sequence
        /// </summary>
        public ICommand LoadSequenceCommand
        {
            get => _LoadSequenceCommand
                ?? (_LoadSequenceCommand = new RelayCommand(
                (obj) =>
                {
                    // With no path, `LoadSequence` always shows the open dialog and, when a file
                    // is picked, makes it the current save target.
                    LoadSequence();
                }
                ));
        }

        /// <summary>
        /// Load last sequence in C-Editor
        /// </summary>
        public ICommand LoadLastSequenceCommand
        {
            get => _LoadLastSequenceCommand
                ?? (_LoadLastSequenceCommand = new RelayCommand(
                (obj) =>
                {
                    // Loads the last programmed sequence file. `CurrentFilePath` is cleared so
                    // Save will not overwrite that file; the command is disabled while it does not
                    // exist.
                    LoadSequence(LastSequencePath);
                    CurrentFilePath = null;
                }
                , (obj) => { return System.IO.File.Exists(LastSequencePath); }
                ));
        }

        /// <summary>
        /// Open C-Sequence Editor Help
        /// </summary>
        public ICommand OpenSequenceCEditorHelpCommand
        {
            get => _OpenSequenceCEditorHelpCommand
                ?? (_OpenSequenceCEditorHelpCommand = new RelayCommand(
                (obj) =>
                {
                    KmmHelp.ShowHelp(KmmHelp.Help_4_4_4_C_Editor);
                }
                ));
        }

        /// <summary>
        /// Subscribes to the mediator before any command is used, so editor switches and selection
        /// changes are seen from construction on.
        /// </summary>
        internal SequenceViewModel(ICore core) : base(core)
        {
            Mediator.Subscribe(MediatorToken.SequenceEditorChanged, new Action<object>(obj =>
            {
                // Payloads that are not a `SequenceEditor` are ignored, leaving visibility
                // unchanged.
                if (obj is SequenceEditor sequenceEditor)
                {
                    CEditorVisibility = (sequenceEditor == SequenceEditor.CEditor) ? Visibility.Visible : Visibility.Collapsed;
                }
            }));
            Mediator.Subscribe(MediatorToken.SelectedElementChanged, new Action<object>(obj =>
            {
                // Every selection change is forwarded; whether the reload event fires is decided
                // by `_IsActive` in `OnSelectedDeviceChanged`.
                OnSelectedDeviceChanged();
            }));
        }

        public SequenceViewModel() : this(null)
        {
        }

        #region Methods

        /// <summary>
        /// Load sequence in C-editor.
        /// If no valid path is specified, the OpenFileDialog is called.
        /// </summary>
        /// <param name="path">Valid path to C-File or null.</param>
        private void LoadSequence(string path = null)
        {
            // A null path or one that does not exist falls back to the open-file dialog. An
            // explicit existing path is read directly and does not change `CurrentFilePath`.
            if (path == null || !System.IO.File.Exists(path))
            {
                // Only a missing template path returns quietly; any other missing path leads to
                // the dialog.
                if (path?.Contains(@"GCC\src\SequenceTemplateC.c") == true)
                    return; // Don't show an error message if the template file is missing.

                using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Multiselect = false,
                    Filter = "C-File (*.c)|*.c",
                    CheckFileExists = true
                })
                {
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        path = openFileDialog.FileName;
                        CurrentFilePath = path;
                    }
                    else
                    {
                        // Cancelling the dialog leaves both `Document` and `CurrentFilePath`
                        // unchanged.
                        return;
                    }
                }
            }

            // The file must still exist when it is opened here, since `FileMode.Open` does not
            // create it. `ReadToEnd` below consumes the whole stream, so the else branch has to
            // seek back to the start.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(new System.IO.FileStream(path, System.IO.FileMode.Open)))
            {
                List<string> lines = new List<string>();

                // The file counts as having a header only if it names all four headers in quotes
                // and each of the three sequence markers appears on at least two lines. Lines are
                // counted after CRLF is turned into LF. For example, a file with
                // `AppCSPS_USER_SEQ_ERROR` on a single line gets the template header in front of
                // it.
                string wholeFile = sr.ReadToEnd();

                // Check if file has zkKMM Header, else add it.
                if (!wholeFile.Contains(@"""L0_TA_datatypes_GCC_ARM.h""") ||
                    !wholeFile.Contains(@"""stm32f0xx.h""") ||
                    !wholeFile.Contains(@"""L0_KannMotDrvTypes.h""") ||
                    !wholeFile.Contains(@"""L2_APPC_SPS_User.h""") ||
                    wholeFile.Replace("\r\n", "\n").Split('\n').Where(line => line.Contains("AppCSPS_USER_SEQ_STANDARD_1")).Count() < 2 ||
                    wholeFile.Replace("\r\n", "\n").Split('\n').Where(line => line.Contains("AppCSPS_USER_SEQ_STANDARD_2")).Count() < 2 ||
                    wholeFile.Replace("\r\n", "\n").Split('\n').Where(line => line.Contains("AppCSPS_USER_SEQ_ERROR")).Count() < 2)
                {
                    // The template must exist and contain the `LOCATEVARSPS tAPPCSPS stAppCSPS;`
                    // line. Every template line up to and including that one is copied as the
                    // header.
                    using (System.IO.StreamReader srH = new System.IO.StreamReader(new System.IO.FileStream(SequenceTemplatePath, System.IO.FileMode.Open)))
                    {
                        string templateLine = string.Empty;
                        while (!templateLine.Contains(@"LOCATEVARSPS tAPPCSPS stAppCSPS;"))
                        {
                            templateLine = srH.ReadLine();
                            lines.Add(templateLine);
                        }
                        // Two blank lines separate the copied header from the user's code.
                        lines.Add(string.Empty);
                        lines.Add(string.Empty);
                    }
                    // The user's file is added after the header as it is, split on LF after CRLF
                    // normalisation.
                    lines.AddRange(wholeFile.Replace("\r\n", "\n").Split('\n'));
                }
                else
                {
                    // Rewinds so the file can be read again line by line; `ReadToEnd` left the
                    // stream at its end.
                    sr.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                    // Copies lines up to and including the first one that contains the
                    // error-function marker.
                    do
                    {
                        lines.Add(sr.ReadLine());
                    }
                    while (!lines.Last().Contains("AppCSPS_USER_SEQ_ERROR") && !sr.EndOfStream);

                    // Reaching the end here rejects the file, even when the marker sits on the
                    // very last line, and leaves the current document unchanged.
                    if (sr.EndOfStream)
                    {
                        Logger.Warning("Try to load a invalid C-File.");
                        MyMessageBox.Show("Invalid C-File. Header is corrupted!", "Invalid C-File", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // These three lines after the marker are copied as they are. If the file ends
                    // earlier, `ReadLine` returns null, which `string.Join` renders as an empty
                    // line.
                    lines.Add(sr.ReadLine()); //Empty line
                    lines.Add(sr.ReadLine()); //Comment
                    lines.Add(sr.ReadLine()); //StartProgramm

                    // The do-while always reads at least once, so a file that ends right after the
                    // three lines above gets one extra empty line.
                    do
                    {
                        lines.Add(sr.ReadLine());
                    }
                    while (!sr.EndOfStream);
                }

                // Lines are joined with CRLF, so the editor always gets Windows line endings
                // whatever the file used.
                Document = new ICSharpCode.AvalonEdit.Document.TextDocument
                {
                    Text = string.Join("\r\n", lines),
                };
                // Raises the change notification again after the setter, so the editor rebinds
                // even if the setter's notification was skipped.
                OnPropertyChanged(nameof(Document));
            }
        }

        /// <summary>
        /// Save sequence in C-File.
        /// If no valid path is specified, the SaveFileDialog is called.
        /// </summary>
        /// <param name="path">Valid path to C-File or null.</param>
        private void SaveSequence(string path = null)
        {
            // With no path, a dialog is shown; cancelling it leaves `path` null, and the check
            // below then ends the method without writing.
            if (path == null)
            {
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
                {
                    CheckPathExists = true,
                    Filter = "C-File (*.c)|*.c"
                };

                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    path = saveFileDialog.FileName;
                }
                saveFileDialog.Dispose();
            }

            if (path == null)
                return;

            // `FileMode.Create` overwrites an existing file, so its old content is fully replaced
            // by the current document text.
            var sw = new System.IO.StreamWriter(new System.IO.FileStream(path, System.IO.FileMode.Create));
            sw.Write(Document.Text);
            sw.Flush();
            sw.Close();
            sw.Dispose();
        }

        private void ProgramSequence(SequenceInC sequence)
        {
            // `Progress<T>` captures the synchronization context of the thread that creates it.
            // Created here on the UI thread, its reports reach the progress window on that thread
            // even though they are raised from the background task.
            var progressIndicator = new Progress<ProgressReport>();
            var progressWindow = new ProgressWindow();
            progressIndicator.ProgressChanged += (s, report) => progressWindow.ReportProgress(report);

            // The download runs on the thread pool while the modal `ShowDialog` at the end blocks
            // this method. Every path through the task closes the window, which ends that block.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Flash persistence is on only for the duration of programming; the `finally`
                    // block turns it off again on success and on every exception.
                    KMCurrent.PersistToFlash = true;
                    // The returned byte is the memory usage that the board view shows until the
                    // next delete clears it.
                    byte memoryUsage = Core.ProgramSequence((IDevice)SelectedElement, sequence, progressIndicator);
                    if (SelectedElement is IVisualControllerBoard visualControllerBoard)
                    {
                        visualControllerBoard.SequenceMemoryUsage = memoryUsage;
                    }
                    progressWindow.Close();
                }
                catch (FormatException ex)
                {
                    // Each handler closes the progress window first, then shows its message
                    // through the dispatcher, because message boxes must be created on the UI
                    // thread.
                    progressWindow.Close();
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, ex.Message, "Compiler error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                }
                catch (ArgumentException ex)
                {
                    progressWindow.Close();
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, ex.Message, "Invalid Input", MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                }
                catch (FeatureNotSupportedException ex)
                {
                    progressWindow.Close();
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, ex.Message, ex.Caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                }
                catch (SPSNotSupportedException ex)
                {
                    progressWindow.Close();
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, ex.Message, ex.Caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                }
                catch (CompilerErrorException ex)
                {
                    progressWindow.Close();
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        // Compiler errors use the custom message box, which takes only a caption
                        // and the message, instead of the standard one.
                        CustomMessageBox.Show(ex.Caption, ex.Message);
                    }));
                }
                catch (KMMCommunicationException messageEx)
                {
                    progressWindow.Close();
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        // Communication failures are shown with the Asterisk icon rather than the
                        // error icon used by the other handlers.
                        MessageBox.Show(Application.Current.MainWindow, messageEx.Message, messageEx.Caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }));
                }
                catch (Exception messageException) when (messageException is IMessageException iEx)
                {
                    progressWindow.Close();
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, iEx.Message, iEx.Caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                }
                catch (Exception ex)
                {
                    progressWindow.Close();
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        // Any other exception is shown under the "Compiler error" caption, with
                        // its message quoted inside a generic text.
                        MessageBox.Show(Application.Current.MainWindow, $"Unknown error occured.\nMessage: \"{ex.Message}\"", "Compiler error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                }
                finally
                {
                    KMCurrent.PersistToFlash = false;
                }
            });

            // Blocks until the background task closes the window, so this method returns only
            // after programming has finished or failed.
            progressWindow.ShowDialog("Program sequence", "Initialization");
        }

        #endregion Methods
        /// <summary>
        /// Called from the `SelectedElementChanged` subscription; while the page is inactive the
        /// change is dropped and not queued for later.
        /// </summary>
        public void OnSelectedDeviceChanged()
        {
            if (_IsActive)
            {
                ReloadCurrentSequence_EventHandler?.Invoke(null, null);
            }
        }

        public void Initialize()
        {
            // Starts the editor with the template and no save target, just as the New command
            // does.
            NewCFileCommand.Execute(null);
        }
        public void Activated()
        {
            // Marks the page as shown, so later selection changes raise the reload event.
            _IsActive = true;
        }
        public void Deactivated()
        {
            // While inactive, selection changes no longer raise the reload event.
            _IsActive = false;
        }
        public void Closing()
        {
        }
    }
}
