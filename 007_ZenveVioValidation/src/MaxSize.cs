/*
 * Logs an error when a collection holds more elements than the constructor's maximum.
 * SizeBase.GetLength supplies the count and refuses strings and non-enumerable values.
 */
using System;

namespace ZenveVio.Validation
{
   public class MaxSize : SizeBase
   {
      private int m_MaxSize;

      public MaxSize(int lMaxSize)
      {
         m_MaxSize = lMaxSize;
      }

      public override void Validate(object lInstance, ValidationResultBuilder lResultBuilder)
      {
         var sSize = GetLength(lInstance, lResultBuilder);

         if(sSize == null)
            return;

         // With a maximum of 3, a list of 4 logs an error and a list of 3 passes.
         if(sSize > m_MaxSize)
         {
            lResultBuilder.LogError(String.Format("Requires maximum of {0} elements, has {1}", m_MaxSize, sSize));
         }
      }
   }
}
