/*
 * Rejects int values below the constructor's bound, so the bound itself passes. Null is accepted,
 * and the base class checks collections per element.
 */
using System;

namespace ZenveVio.Validation
{
   public class GteInt : ValidationAttributeIEnumerable
   {
      private int m_GteValue;

      public GteInt(int lGteValue) 
      {
         m_GteValue = lGteValue;
      }

      public override void ValidateElement(object lElement, ValidationResultBuilder lResult)
      {
         if(lElement == null)
            return;

         // Only a boxed int qualifies, so long, short or float values log a cast error.
         if (!(lElement is int))
         {
            lResult.LogError("Value cannot be casted into a int");
            return;
         }

         var sCastVal = (int)lElement;

         if (sCastVal < m_GteValue)
         {
            lResult.LogError(String.Format("Value must be greater than or equal to {0}, is {1}", m_GteValue, sCastVal));
         }
      }
   }
}
