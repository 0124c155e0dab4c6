/*
 * Runs the full Validator pass on a field's value or on each collection element. Its Priority of
 * 1000 orders it after attributes that use the default 500.
 */
using UnityEngine;

namespace ZenveVio.Validation
{
   public class Validate : ValidationAttributeIEnumerable
   {
      public override void ValidateElement(object lElement, ValidationResultBuilder lResult)
      {
         Validator.Validate(lElement, lResult);
      }

      public override int Priority
      {
         get { return 1000; }
      }
   }
}
