/*
 * Car types where Any is 0 and every other value is a distinct power of two from 2 to 256, so each
 * holds its own bit.
 */
using System.Diagnostics.Contracts;
using Newtonsoft.Json;
using GartaVan.Annotations;
using GartaVan.DTO;

namespace GartaVan.Model
{
    public enum CarType
    {
        Any = 0,
        Sedan = 2,
        Combi = 4,
        MiniBus = 8,
        Eco = 16,
        Electric = 32,
        Premium = 64,
        Inva = 128,
        Bus = 256
    }
}
