/*
 * Holds the outcome of a validation run. Valid is false once any error was logged, and Log holds
 * the error lines, each prefixed with its object path.
 */
using UnityEngine;

namespace ZenveVio.Validation
{
   public class ValidationResult
   {
      private bool m_Valid;
      private string m_Log;

      internal ValidationResult(bool lValid, string lLog)
      {
         m_Valid = lValid;
         m_Log = lLog;
      }

      public bool Valid
      {
         get
         {
            return m_Valid;
         }
      }

      public string Log
      {
         get
         {
            return m_Log;
         }
      }
   }
}
