/*
 * Rejects float values below the bound given to the constructor, logging one error for each
 * failing value. Null passes, and the base class checks collections per element.
 */
using System;

namespace ZenveVio.Validation
{
   public class GteFloat : ValidationAttributeIEnumerable
   {
      private float m_GteValue;

      public GteFloat(float lGteValue) 
      {
         m_GteValue = lGteValue;
      }

      public override void ValidateElement(object lElement, ValidationResultBuilder lResult)
      {
         if(lElement == null)
            return;

         // Only a boxed float passes this test, so a boxed int or double logs a cast error instead
         // of being converted.
         if (!(lElement is float))
         {
            lResult.LogError("Value cannot be casted into a float");
            return;
         }

         var sCastVal = (float)lElement;

         if (sCastVal < m_GteValue)
         {
            lResult.LogError(String.Format("Value must be greater than or equal to {0}, is {1}", m_GteValue, sCastVal));
         }
      }
   }
}
