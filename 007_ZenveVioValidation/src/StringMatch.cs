/*
 * Checks that each string value, or each string in a collection, contains a match for a regular
 * expression set at construction, and null passes. An invalid pattern does not throw at
 * construction; instead it is logged as an error whenever a non-null value is validated.
 */
using System;
using System.Text.RegularExpressions;

namespace ZenveVio.Validation
{
   public class StringMatch : ValidationAttributeIEnumerable
   {
      private Regex m_Pattern = null;
      private string m_Expression = null;

      public StringMatch(string lPattern)
      {
         try
         {
            m_Expression = lPattern;
            m_Pattern = new Regex(lPattern);
         }
         catch(Exception)
         {
            m_Pattern = null;
         }
      }

      public override void ValidateElement(object lElement, ValidationResultBuilder lResult)
      {
         if(lElement == null)
            return;

         if(m_Pattern == null)
         {
            lResult.LogError(String.Format("Cannot match string as regular expression '{0}' is invalid.", m_Expression ?? "_null_"));
            return;
         }

         var sString = lElement as string;
        
         if(sString == null)
         {
            lResult.LogError("Cannot apply StringMatch attribute to non string type.");
            return;
         }

         // IsMatch finds a match anywhere in the string, so the pattern "\d" accepts "a1b".
         // Anchors are needed to require a whole-string match.
         if(!m_Pattern.IsMatch(sString))
         {
            lResult.LogError(String.Format("string '{0}' does not match expression '{1}'.", sString, m_Expression ?? "_null_"));
            return;
         }
      }
   }
}
