/*
 * Plain data for one task row: an enabled flag, a Start or End stage, and target, parameter and
 * comment text.
 */
using System;

namespace WelbeTix
{
   public class ClientTask
   {
      public enum ClientTaskStage
      {
         Start,
         End
      }

      public Boolean m_bEnabled = true;
      public ClientTaskStage m_ClientTaskStage;
      public String m_szTarget = "";
      public String m_szParameters = "";
      public String m_szComment = "";
   }
}
