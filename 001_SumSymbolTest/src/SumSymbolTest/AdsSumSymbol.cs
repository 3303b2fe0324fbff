/*
 * Thin wrapper over one AdsSession that AdsConnect creates; every other method uses that session,
 * so AdsConnect must run first.
 */
using TwinCAT.Ads;
using TwinCAT.TypeSystem;

namespace SumSymbolTest;

public class AdsSumSymbol
{
    public AdsSession _adsSession;

    public void AdsConnect(AmsNetId netid, int port)
    {
        _adsSession = new AdsSession(netid, port);
    }

    public bool AddPlcSymbol(string plcName)
    {
        // Returns true whenever AddSymbol returns without throwing.
        _adsSession.AddSymbol(plcName);
        return true;
    }

    public void SumRead()
    {
        _adsSession.SumRead();
    }

    public object GetValueByName(string plcName)
    {
        var symbol = _adsSession.Symbols[plcName];
        // Returns null when the name is not found.
        return symbol?.ReadValue();
    }
}
