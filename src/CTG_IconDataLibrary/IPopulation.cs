using System;

namespace CTG_IconDataLibrary
{
    public interface IPopulation {}
}
