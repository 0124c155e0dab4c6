using UnityEngine;

namespace ZenveVio.Validation
{
   /// <summary>
   /// Hook for rules spanning several fields. Errors go to the same builder under the object's
   /// path.
   /// </summary>
   public interface IValidatable
   {
      /// <summary>
      /// Custom validation, run after all fields of this object are tested with any given ValidationAttribute
      /// </summary>
      /// <param name="lResult">Validation result.</param>
      void Validate(ValidationResultBuilder lResult);
   }
}
