/*
 * Unity component exposing NAT-punch and port settings in the inspector; on Awake it writes a
 * short log line.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace TalraRex
{
   public class ConsoleProRemoteServer : MonoBehaviour
   {
      public bool useNATPunch = false;
      public int port = 51000;

      public void Awake ()
      {
         Debug.Log ("cp");
      }
   }
}
