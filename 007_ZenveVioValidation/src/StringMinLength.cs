/*
 * Requires each string value, or each string in a collection, to have at least the constructor's
 * number of characters. Null passes and non-strings log an error.
 */
using System;

namespace ZenveVio.Validation
{
   public class StringMinLength : ValidationAttributeIEnumerable
   {
      private int m_MinLength;

      public StringMinLength(int lMinLength)
      {
         m_MinLength = lMinLength;
      }

      public override void ValidateElement(object lInstance, ValidationResultBuilder lResult)
      {
         if(lInstance == null)
            return;
         
         var sString = lInstance as string;
         
         if(sString == null)
         {
            lResult.LogError("Cannot apply StrMinLength attribute to non string type.");
            return;
         }
         
         var sLength = sString.Length;
         // With a minimum of 3, "ab" logs an error and "abc" passes. An empty string is measured
         // as length 0.
         if (sLength < m_MinLength)
         {
            lResult.LogError(String.Format("Requires minimum of {0} characters, has {1}", m_MinLength, sLength));
            return;
         }
      }
   }
}
