/*
 * Turns a C-source sequence, passed as a string array, into a SequenceInC. A one-element array
 * fills CFileString. A longer array fills UserFunctionOne from the first element and ErrorFunction
 * from the second. Blank bodies become "mNOP();". Any input that is not a string array throws.
 */
using Zalretec.KMManager.Model;
using System.Collections.Generic;
using System;

namespace Zalretec.KMManager.Logic.Interpreter {
  internal class CFileInterpreter : SequenceInterpreter {
    public override SequenceInC Interpret(Version sequenceVersion,
                                          string sequenceDescription,
                                          object sequence,
                                          KMSystem system,
                                          ref HashSet<UserFeature> unsupportedFeatures) {
      // The as-cast gives null for any other object type, which skips to the exception at the end.
      var parts = sequence as string[];
      if (parts != null) {
        SequenceInC resultSeq;
        if (parts.Length == 1) { // Sequence 1.6 and Sequence 2.2
          resultSeq = new SequenceInC { CFileString = parts[0] };
          // IsNullOrWhiteSpace also covers null and empty, so any blank body is replaced by the
          // mNOP(); call.
          if (string.IsNullOrEmpty(resultSeq.CFileString) || string.IsNullOrWhiteSpace(resultSeq.CFileString)) {
            resultSeq.CFileString = "mNOP();";
          }
          return resultSeq;
        }
        else { // Sequence ErrorSequence 1.6 or higher
          resultSeq = new SequenceInC {
            UserFunctionOne = parts[0], 
            ErrorFunction = parts[1] 
          };
          if (string.IsNullOrEmpty(resultSeq.UserFunctionOne) || string.IsNullOrWhiteSpace(resultSeq.UserFunctionOne)) {
            resultSeq.UserFunctionOne = "mNOP();";
          }
          if (string.IsNullOrEmpty(resultSeq.UserFunctionTwo) || string.IsNullOrWhiteSpace(resultSeq.UserFunctionTwo)) {
            resultSeq.UserFunctionTwo = "mNOP();";
          }
          if (string.IsNullOrEmpty(resultSeq.ErrorFunction) || string.IsNullOrWhiteSpace(resultSeq.ErrorFunction)) {
            resultSeq.ErrorFunction = "mNOP();";
          }
          return resultSeq;
        }
      }
      throw new Exception("Invalid Interpreter Input!");
    }
  }
}
