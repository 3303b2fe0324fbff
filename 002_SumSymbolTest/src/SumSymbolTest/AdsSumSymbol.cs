/*
 * Wraps one ADS session. AdsConnect creates it, AddPlcSymbol registers names in its symbol list,
 * SumRead refreshes them together, and GetValueByName finds a value by instance path. The session
 * field is set only in AdsConnect, so that call must come first.
 */
using System;

using TwinCAT.Ads;
using TwinCAT.Ads.TcpRouter;

namespace SumSymbolTest
{
    public class AdsSumSymbol
    {
        public AdsSession _adsSession;

        public void AdsConnect(AmsNetId netid, int port)
        {
            try
            {
                _adsSession = new AdsSession(netid, port); // Create AdsSession with NetId and port

            }

            catch (Exception)
            {
                // Rethrows unchanged, so a failed connect leaves the field as it was.
                throw;
            }
        }

        /// <summary>
        /// Adds PLC Symbol.
        /// </summary>
        public bool AddPlcSymbol(string plcName)
        {
            try
            {
                _adsSession.Symbols.Add(plcName);
                return false;
            }

            catch (Exception)
            {
                // Any failure from Add yields true, so the result reports an error, not success;
                // the exception itself is dropped.
                return true;
            }
        }



        public void SumRead()
        {
            _adsSession.Symbols.Read(true);
        }

        public object? GetValueByName(string plcName)
        {
            object? result = default;

            int i = 0;

            // Stops at the first unloaded entry or at any exception, returning what was found
            // before it. If several loaded entries share the path, the last one wins; if none
            // match, null.
            while (true)
            {
                try
                {
                    switch (_adsSession.Symbols[i].Value)
                    {
                        case SymbolUnloadedValue:
                            return result;
                        case SymbolLoadedValue symbol:
                            if (symbol.Symbol.InstancePath == plcName)
                            {
                                result = symbol.Value;
                            }
                            break;
                    }
                    i++;
                }
                catch
                {
                    break;
                }

            }
            return result;
        }
    }
}
