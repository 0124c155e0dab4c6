/*
 * Collects validation errors during a run and tracks where in the object graph each one occurs.
 * Each stack entry holds a full path, built from the parent's path plus an object name, field name
 * or index. Each push returns a PopDisposable that removes the entry, so pushes must sit in using
 * blocks to stay balanced. LogError marks the run invalid and appends a line of path and message,
 * and Result copies both into a ValidationResult.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ZenveVio.Validation
{
   public class ValidationResultBuilder
   {
      /// <summary>
      /// Dispose pops only the first time it is called on this value. A default instance has no
      /// builder and does nothing.
      /// </summary>
      internal struct PopDisposable : IDisposable
      {
         private ValidationResultBuilder m_Results;
         private bool m_Popped;

         internal PopDisposable(ValidationResultBuilder lResult)
         {
            m_Results = lResult;
            m_Popped = false;
         }

         public void Dispose()
         {
            if(m_Results == null)
               return;

            if(m_Popped)
               return;

            m_Results.Pop();
            m_Popped = true;
         }
      }


      private bool m_Valid;
      private Stack<string> m_Path;
      private StringBuilder m_Builder;

      private static Regex s_NameMatchExpression = new Regex(@"[A-Z]|\d+", RegexOptions.Singleline);
      /// <summary>
      /// Turns field names into words by putting a space before each capital and each digit run.
      /// For example, "m_MaxHealth2" becomes "m_ Max Health 2", and dropping the m_ prefix gives
      /// "Max Health 2". If nothing is left after the prefix, the raw name is returned.
      /// </summary>
      private static string PretifyName(string lName)
      {
         if(lName == null)
            return null;

         var sStr = s_NameMatchExpression.Replace(lName, delegate(Match lMatch)
         {
            return " " + lMatch.ToString();
         });

         if(sStr.StartsWith("m_"))
         {
            sStr = sStr.Substring(2);
            sStr = sStr.Trim();
            if(String.IsNullOrEmpty(sStr))
               return lName;
         }

         return sStr.Trim();
      }

      internal ValidationResultBuilder()
      {
         m_Valid = true;
         m_Path = new Stack<string>();
         m_Builder = new StringBuilder();
      }

      /// <summary>
      /// Each entry already holds the full path, so the top entry is the current location. An empty
      /// string means no object has been pushed.
      /// </summary>
      private string Path
      {
         get 
         {
            if(m_Path.Count == 0)
               return "";

            return m_Path.Peek();
         }
      }

      public bool Valid
      {
         get { return m_Valid; }
      }

      internal ValidationResult Result
      {
         get
         {
            return new ValidationResult(Valid, m_Builder == null ? null : m_Builder.ToString());
         }
      }

      public void LogError(string lMessage)
      {
         m_Valid = false;
         m_Builder.Append(Path);
         m_Builder.Append(": ");
         m_Builder.AppendLine(lMessage ?? "*Missing validation error message*");
      }

      /// <summary>
      /// Names the object with ToString and joins it to an existing path with " / ".
      /// </summary>
      internal PopDisposable PushObject(object lInstance)
      {
         string sFieldName = (lInstance == null ? null : lInstance.ToString()) ?? "'null'";
         if(String.IsNullOrEmpty(Path))
            m_Path.Push(sFieldName);
         else
            m_Path.Push(String.Format("{0} / {1}", Path, sFieldName));

         return AutoPop;
      }

      /// <summary>
      /// Fields join with a dot; for example, an object whose ToString is "Player" gives
      /// "Player.Max Health".
      /// </summary>
      internal PopDisposable PushField(FieldInfo lField)
      {
         string sFieldName = (lField == null ? null : PretifyName(lField.Name)) ?? "'null'";
         if(String.IsNullOrEmpty(Path))
            m_Path.Push(sFieldName);
         else
            m_Path.Push(String.Format("{0}.{1}", Path, PretifyName(lField == null ? null : lField.Name) ?? "'null'"));

         return AutoPop;
      }

      /// <summary>
      /// An index is appended directly, so element 2 of that field gives "Player.Items[2]".
      /// </summary>
      internal PopDisposable PushIndex(int lIndex)
      {
         if(String.IsNullOrEmpty(Path))
            m_Path.Push(String.Format("[{0}]", lIndex.ToString()));
         else
            m_Path.Push(String.Format("{0}[{1}]", Path, lIndex.ToString()));

         return AutoPop;
      }

      private void Pop()
      {
         if(m_Path.Count == 0)
         {
            // An unbalanced pop is reported to the Unity console and ignored instead of throwing.
            UnityEngine.Debug.LogError("ZenveVio.Validation.Validator: Trying to pop entry from validation object path when no data exists.");
            return;
         }

         m_Path.Pop();
      }

      private PopDisposable AutoPop
      {
         get
         {
           return new PopDisposable(this); 
         }
      }
   }
}
