/*
 * Wraps a list of ClientTask objects for property display and editing. ToString gives the summary
 * shown for the property. The setter and getter copy the list through ArrayList.Clone, a shallow
 * copy, so callers get their own list but the same ClientTask objects.
 */
using System;
using System.Collections;

namespace WelbeTix
{
   public class ClientTasks
   {
      public Boolean m_bReadOnly;
      public Boolean m_bVarious;

      //We don't want this public the parent object is not cloned.
      ArrayList m_alClientTasks = new ArrayList();

      public ClientTasks()
      {
      }
      
      /// <summary>
      /// A read-only flag wins over the Various flag; otherwise the count is shown, for example
      /// three tasks give "3 Tasks Defined".
      /// </summary>
      public override String ToString()
      {
         if (m_bReadOnly == true)
         {
            return "";
         }

         if (m_bVarious == true)
         {
            return "Various";
         }

         return m_alClientTasks.Count.ToString() + " Tasks Defined";
      }

      public void SetClientTasks(System.Collections.ArrayList alFilters)
      {
         m_alClientTasks = (System.Collections.ArrayList)alFilters.Clone();
      }

      public void GetClientTasks(out System.Collections.ArrayList alFilters)
      {
         alFilters = (System.Collections.ArrayList)m_alClientTasks.Clone();
      }
   }
}
