/*
 * Requires each string value, or each string in a collection, to have exactly the length given to
 * the constructor. Null passes and non-strings log an error.
 */
using System;

namespace ZenveVio.Validation
{
   public class StringLength : ValidationAttributeIEnumerable
   {
      private int m_Length;

      public StringLength(int lLength)
      {
         m_Length = lLength;
      }

      public override void ValidateElement(object lInstance, ValidationResultBuilder lResult)
      {
         if(lInstance == null)
            return;
         
         var sString = lInstance as string;
        
         if(sString == null)
         {
            lResult.LogError("Cannot apply StrLength attribute to non string type.");
            return;
         }

         var sLength = sString.Length;
         // The length must match exactly: with a length of 4, both "abc" and "abcde" log an error.
         if(sLength != m_Length)
         {
            lResult.LogError(String.Format("Requires {0} characters, has {1}", m_Length, sLength));
            return;
         }
      }
   }
}
