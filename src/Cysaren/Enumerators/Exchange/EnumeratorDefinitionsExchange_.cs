namespace Cysaren.Enumerators.Exchange
{
   /// <summary>
   /// Plain string callback so log text can go to a native or managed sink alike.
   /// </summary>
   public delegate void LogDelegate(string pMessage);

// ReSharper disable once InconsistentNaming
   public delegate void LogFileDelegate(string pMessage);
}
