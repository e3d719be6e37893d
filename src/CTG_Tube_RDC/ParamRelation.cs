using System;

namespace CTG_Tube_RDC.ParamRelation
{

}
