/*
 * Base for size attributes. GetLength returns a collection's element count, or returns null after
 * logging why the value cannot be measured, and subclasses compare the count with their bound.
 */
using System.Collections;

namespace ZenveVio.Validation
{
   public abstract class SizeBase : ValidationAttribute
   {
      public SizeBase()
      {
      }

      protected int? GetLength(object lInstance, ValidationResultBuilder lResultBuilder)
      {
         if(lInstance == null)
            return null;

         var sString = lInstance as string;

         // Strings implement IEnumerable but are refused before that test, so they never get an
         // element count here.
         if(sString != null)
         {
            lResultBuilder.LogError("Cannot use Length attribute for string type. Use StrLength instead.");
            return null;
         }

         var sEnumerable = lInstance as IEnumerable;
         if(sEnumerable == null)
         {
            lResultBuilder.LogError("Cannot enforce length constraint for object that does not implement IEnumerable.");
            return null;
         }

         var sCollection = lInstance as ICollection;
         // A sequence without ICollection is walked once to count it; for example, a sequence of 5
         // items yields 5.
         if(sCollection == null)
         {
            int sElementCount = 0;
            foreach(var sElement in sEnumerable)
            {
               ++sElementCount;
            }

            return sElementCount;
         }

         return sCollection.Count;
      }
   }
}
