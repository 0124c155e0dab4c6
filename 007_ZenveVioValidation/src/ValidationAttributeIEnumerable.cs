/*
 * Lets an attribute written for single values apply to collections. Validate passes null, strings
 * and non-enumerable values straight to ValidateElement, and otherwise calls it for every element,
 * with that element's index on the result path.
 */
using System.Collections;
using System.Collections.Generic;

namespace ZenveVio.Validation
{
   public abstract class ValidationAttributeIEnumerable : ValidationAttribute
   {
      public abstract void ValidateElement(object lElement, ValidationResultBuilder lResult);

      public sealed override void Validate(object lInstance, ValidationResultBuilder lResultBuilder)
      {
         if (lInstance == null)
         {
            ValidateElement(lInstance, lResultBuilder);
            return;
         }

         // Strings are IEnumerable of char, so without this test each character would be validated
         // separately.
         if(lInstance is string)
         {
            ValidateElement(lInstance, lResultBuilder);
            return;
         }

         var sEnumerable = lInstance as IEnumerable;

         if(sEnumerable == null)
         {
            ValidateElement(lInstance, lResultBuilder);
            return;
         }

         int sIndex = 0;
         foreach (var sElement in sEnumerable)
         {
            using (lResultBuilder.PushIndex(sIndex))
            {
               ValidateElement(sElement, lResultBuilder);
            }
            ++sIndex;
         }
      }
   }
}
