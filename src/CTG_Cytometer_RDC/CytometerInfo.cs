using System;

namespace CTG_Cytometer_RDC
{
    [Serializable] public class CytometerInfo {}
    [Serializable] public class CytometerChannel {}
}
