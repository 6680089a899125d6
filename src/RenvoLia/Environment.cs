/*
 * Environments; Production is the zero value, so a default field reads Production.
 */
using System;


namespace RenvoLia
{
    public enum Environment
    {
        Production,
        Staging,
        Development,
    }
}
