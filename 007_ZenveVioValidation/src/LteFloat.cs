/*
 * Rejects float values above the constructor's upper bound, with equality allowed. Null passes,
 * and the base class checks collection elements one by one.
 */
using System;

namespace ZenveVio.Validation
{
   public class LteFloat : ValidationAttributeIEnumerable
   {
      private float m_LteValue;

      public LteFloat(float lLteValue) 
      {
         m_LteValue = lLteValue;
      }

      public override void ValidateElement(object lElement, ValidationResultBuilder lResult)
      {
         if(lElement == null)
            return;

         if (!(lElement is float))
         {
            lResult.LogError("Value cannot be casted into a float");
            return;
         }

         var sCastVal = (float)lElement;

         // With a bound of 10, a value of 10 passes and 10.5 logs an error.
         if (sCastVal > m_LteValue)
         {
            lResult.LogError(String.Format("Value must be less than or equal to {0}, is {1}", m_LteValue, sCastVal));
         }
      }
   }
}
