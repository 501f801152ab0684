using System;
using ProgressWindowProject;
using Zalretec.KM.Framework.Sequencer;
using Zalretec.KMM.Model.Interfaces;

namespace Zalretec.KMM.Logic
{
    // PLACEHOLDER, being replaced by the sequence work (issue 6): ProgramSequence/DeleteSequence through 017's Compiler.
    public partial class Core
    {
        public byte ProgramSequence(IDevice device, SequenceInC sequence, IProgress<ProgressReport> progressIndicator) => throw new NotImplementedException();

        public void DeleteSequence(IDevice device) => throw new NotImplementedException();
    }
}
