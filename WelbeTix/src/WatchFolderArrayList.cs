/*
 * An ArrayList of watch folders with flags that change how ToString summarizes it for display.
 * Read-only wins over Various; otherwise the count is shown, such as "2 Folders Defined".
 */
using System;

namespace WelbeTix
{
   public class WatchFolderArrayList : System.Collections.ArrayList
   {
      public bool m_bReadOnly;
      public bool m_bVarious;
   
      public override String ToString()
      {
         if (m_bReadOnly == true)
         {
            return "Backup Function Not Installed.";
         }

         if (m_bVarious == true)
         {
            return "Various";
         }

         return this.Count + " Folders Defined";
      }

      public Boolean MyProp   
      {   
         get   
         {   
            return true;   
         }   
      }
   }
}
