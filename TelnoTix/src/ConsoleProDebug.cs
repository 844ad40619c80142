/*
 * Sends console messages to Unity's Debug.Log as plain text, marking filter and watch calls in the
 * text.
 */
using UnityEngine;

public static class ConsoleProDebug
{
   public static void Clear ()
   {
   }
   
   public static void LogToFilter (string message, string filter)
   {
      // A message "Hit" with filter "AI" logs as "Hit @AI".
      Debug.Log (message + " @" + filter);
   }
   
   public static void Watch (string key, string val)
   {
      Debug.Log ("[WATCH] " + key + " - watch expression " + val + " added to debugger");
   }
}
