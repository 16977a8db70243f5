using Belririo.Collections.Mover;

namespace Belririo.Security
{
    /// <summary>
    /// Objekt s moznosti overeni.
    /// </summary>
    /// <para>Objekty, ktere implementuji tento prvek, jsou schopny se overit vuci serveru.</para>
    public interface IAuthorizable
    {
        /// <summary>
        /// Prepocita klienta (klienta se serverem) na hodnotu posilanou serveru.
        /// </summary>
        /// <param name="strSeed">Hodnota posialana serverem. Od ni se odviji prepocitani. (Z duvodu overeni osoby - vezmi co poslal server a zasifruj to sifrou.</param>
        /// <returns>Prepsana hodnota.</returns>
        string Authorize(string strSeed);
    }
}
