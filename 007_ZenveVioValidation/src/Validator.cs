/*
 * Walks an object by reflection. For each field, public or not and static or instance, it runs the
 * field's ValidationAttributes on the field's value in ascending Priority order, then calls
 * IValidatable.Validate on the object itself. The Validate attribute calls back into the internal
 * overload, so nested objects share one builder and path stack. The public entry point creates the
 * builder and returns its snapshot.
 */
using System;
using System.Linq;
using System.Reflection;

namespace ZenveVio.Validation
{
   public static class Validator
   {
      public static ValidationResult Validate(object lInstance)
      {
         var sResult = new ValidationResultBuilder();

         Validate(lInstance, sResult);

         return sResult.Result;
      }

      internal static void Validate(object lInstance, ValidationResultBuilder lResultBuilder)
      {
         if(lResultBuilder == null)
            throw new ArgumentNullException("ZenveVio.Validation.Validateor.Validate(...) lResultBuilder is null.");

         // A null root records nothing, so the public overload returns Valid true with an empty
         // log.
         if(lInstance == null)
            return;

         //Begin recording for this instance
         using(lResultBuilder.PushObject(lInstance))
         {
            //Run validations on fields (recursing for ValidationAttribute.Validate( implementation)
            foreach(var sField in lInstance.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).ToArray())
            {
               // Every field gets a path entry whether or not it has attributes. The entry is
               // popped before IValidatable runs, so errors logged there carry only the object's
               // path.
               using(lResultBuilder.PushField(sField))
               {
                  //Order validation some way so that Validate runs last
                  var sValidations = sField.GetCustomAttributes(typeof(ValidationAttribute), true).Select(delegate(object a){ return a as ValidationAttribute; }).OrderBy(delegate(ValidationAttribute a){ return a.Priority; }).ToArray();

                  //Get object
                  var sInstance = sField.GetValue(lInstance);

                  //Validate
                  foreach(var sValidation in sValidations)
                     sValidation.Validate(sInstance, lResultBuilder);
               }
            }

            //Run validation in validatable object
            var sValidatable = lInstance as IValidatable;
            if(sValidatable == null)
               return;

            // Runs after all field checks, so custom logic can read Valid to see whether any field
            // already failed.
            sValidatable.Validate(lResultBuilder);
         }
      }
   }
}
