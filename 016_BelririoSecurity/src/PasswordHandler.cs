namespace Belririo.Security
{
    /// <summary>
    /// Delegát okna pro zadání hesla.
    /// </summary>
    /// <para>Tento delegát vrací parameter, což je heslo, které zadal uživate v tomto okně do
    /// předešlí pokusu.</para>
    /// <para>Návratová hodnota je nové zadané heslo.</para>
    public delegate string PasswordHandler(string strTriedPassword);
}
