using UnityEngine;
using System;

namespace ZenveVio.Validation
{
   /// <summary>
   /// Validator runs every attribute on a field in ascending Priority order, and each attribute
   /// adds errors to the shared builder.
   /// </summary>
   public abstract class ValidationAttribute : Attribute
   {
      /// <summary>
      /// Executes validation for given instance
      /// </summary>
      /// <param name="lInstance">Instance to validate. Can be null.</param>
      /// <param name="lResultBuilder">Result of validation.</param>
      public abstract void Validate(object lInstance, ValidationResultBuilder lResultBuilder);

      /// <summary>
      /// Decides what order to validate attributes
      /// </summary>
      public virtual int Priority
      {
         get
         {
            return 500;
         }
      }
   }
}
