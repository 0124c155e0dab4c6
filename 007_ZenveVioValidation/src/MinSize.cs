/*
 * Logs an error when a collection holds fewer elements than the constructor's minimum, using
 * SizeBase.GetLength for the count.
 */
using System;

namespace ZenveVio.Validation
{
   public class MinSize : SizeBase
   {
      private int m_MinSize;

      public MinSize(int lMinSize)
      {
         m_MinSize = lMinSize;
      }

      public override void Validate(object lInstance, ValidationResultBuilder lResultBuilder)
      {
         var sSize = GetLength(lInstance, lResultBuilder);

         // Null means either the input was null or GetLength has already logged why it could not
         // count, so no second error is added.
         if(sSize == null)
            return;

         if(sSize < m_MinSize)
         {
            lResultBuilder.LogError(String.Format("Requires minimum of {0} elements, has {1}", m_MinSize, sSize));
         }
      }
   }
}
