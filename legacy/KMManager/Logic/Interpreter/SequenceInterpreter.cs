/*
 * Base contract that turns a stored sequence object into a SequenceInC for a KMSystem, adding any
 * needed features to the caller's set.
 */
using Zalretec.KMManager.Model;
using System;
using System.Collections.Generic;

namespace Zalretec.KMManager.Logic.Interpreter {
  public abstract class SequenceInterpreter {

    public abstract SequenceInC Interpret(Version sequenceVersion,
                                          string sequenceDescription,
                                          object sequence,
                                          KMSystem system,
                                          ref HashSet<UserFeature> neededFeatures);

    public event EventHandler<UserFeature> ReportMissingFeatureEvent;

    /// <summary>
    /// The null-conditional invoke makes reporting a feature with no subscribers do nothing.
    /// </summary>
    protected void OnReportMissingFeatureEvent(UserFeature feature) {
      this.ReportMissingFeatureEvent?.Invoke(this, feature);
    }
  }
}
