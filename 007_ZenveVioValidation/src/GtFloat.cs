/*
 * Rejects float values that are not strictly above the bound given to the constructor. Null
 * passes, and the base class checks collections per element.
 */
using System;

namespace ZenveVio.Validation
{
   public class GtFloat : ValidationAttributeIEnumerable
   {
      private float m_GtValue;

      public GtFloat(float lGtValue) 
      {
         m_GtValue = lGtValue;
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

         // Equal values fail: with a bound of 0, a value of 0 logs an error.
         if (sCastVal <= m_GtValue)
         {
            lResult.LogError(String.Format("Value must be greater than {0}, is {1}", m_GtValue, sCastVal));
         }
      }
   }
}
