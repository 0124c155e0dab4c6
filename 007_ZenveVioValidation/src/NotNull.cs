/*
 * Checks a field's value for null. When Elements is set, it also checks every item of an
 * enumerable value and logs each null item under its index. Field defaults to true and Elements to
 * false, so by default only the field itself is checked.
 */
using System.Collections.Generic;

namespace ZenveVio.Validation
{
   public class NotNull : ValidationAttribute
   {
      private bool m_Field = true;
      private bool m_Elements;

      public NotNull()
      {
      }

      public bool Field
      { get { return m_Field; } set { m_Field = value; } }

      public bool Elements
      { get { return m_Elements; } set { m_Elements = value; } }

      public override void Validate(object lInstance, ValidationResultBuilder lResult)
      {
         // A null value returns before any element check, even when Elements is set. With Field
         // false, a null value passes silently.
         if (lInstance == null)
         {
            if (m_Field)
            {
               lResult.LogError("Required field is null.");
            }
            return;
         }

         if (!m_Elements)
            return;

         //Validate elements in enumerable object
         var sEnumerable = lInstance as System.Collections.IEnumerable;
         if(sEnumerable == null)
         {
            lResult.LogError("Cannot evaluate elements of object that does not implement IEnumerable.");
            return;
         }

         int sIndex = 0;
         foreach (var sElement in sEnumerable)
         {
            // The index is pushed onto the path before the check and popped on dispose, so each
            // error names the item's position, such as "...Items[2]".
            using (lResult.PushIndex(sIndex))
            {
               if(sElement == null)
               {
                  lResult.LogError("IEnumerable contained null element.");
               }
            }
            ++sIndex;
         }
      }
   }
}
