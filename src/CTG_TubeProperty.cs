/*
 * Report properties describing the current tube. Each subclass constructor fixes a property group
 * and a position within it, Name comes from a resource string, and Value is read live from
 * TubeManage.Current, giving an empty string when there is no current tube. Basic properties cover
 * name, sample number, operator and test time. Conclusion properties cover analyser, analysis
 * time, reviewer, review time and review comment, indexed 0 to 4 in that order.
 */
using CTG_ReportElement_RDC;
using System;

namespace EldaTec
{
    [Serializable]
    public abstract class CTG_TubeProperty : CTG_Property
    {
        /// <summary>
        /// Not serialized, so a deserialized property has a null TubeManage. It must be assigned
        /// before Value is read, because every Value getter dereferences it.
        /// </summary>
        [NonSerialized]
        private ITubeManage _tubeManage;
        /// <summary>
        /// 得到实验管理对象
        /// </summary>
        public ITubeManage TubeManage
        {
            get
            {
                return _tubeManage;
            }
            set
            {
                _tubeManage = value;
            }
        }

        /// <summary>
        /// Set by each subclass constructor; Group only exposes it.
        /// </summary>
        protected Enum_PropertyGroup m_group;
        public override Enum_PropertyGroup Group
        {
            get
            {
                return m_group;
            }
        }

        /// <summary>
        /// Position within the group: 0–4 in Conclusion and 0–3 in Basic.
        /// </summary>
        protected int m_index;
        public override int IndexofGroup
        {
            get
            {
                return m_index;
            }
        }

        /// <summary>
        /// The resource string supplies the layout for Name and Value. Value is read at call time,
        /// so the text follows the current tube.
        /// </summary>
        public override string ToString()
        {
            return string.Format(EldaTec.Properties.Resources.String_TubePropertyFormatter, Name, Value);
        }

        /// <summary>
        /// Builds a new object of the runtime subclass through its public parameterless
        /// constructor, which sets group and index again, and shares the same TubeManage. No value
        /// needs copying because Value is read live.
        /// </summary>
        public override CTG_Property Clone()
        {
            CTG_TubeProperty prop = (CTG_TubeProperty)Activator.CreateInstance(this.GetType());
            prop.TubeManage = this._tubeManage;
            return prop;
        }


    }

    /// <summary>
    /// 试管复查注释
    /// </summary>
    [Serializable]
    class CTG_TubeReviewedComment : CTG_TubeProperty
    {
       
        /// <summary>
        /// 构造函数
        /// </summary>
        public CTG_TubeReviewedComment()
        {
            m_group = Enum_PropertyGroup.Enum_PropertyGroup_Conclusion;
            // Last of the five Conclusion entries, after analyser, analysis time, reviewer and
            // review time.
            m_index = 4;
        }

        public override string Name
        {
            get { return EldaTec.Properties.Resources.String_TubePropertyName_ReviewedComment; }
        }

        public override string Value
        {
            get
            {
                if (TubeManage.Current == null)
                {
                    return string.Empty;
                }
                else
                {
                    return TubeManage.Current.AuditInfo.ReviewComment;
                }
            }          
        }
    }

    /// <summary>
    /// 试管复查人
    /// </summary>
    [Serializable]
    class CTG_TubeReviewedBy : CTG_TubeProperty
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CTG_TubeReviewedBy()
        {
            m_group = Enum_PropertyGroup.Enum_PropertyGroup_Conclusion;
            // Reviewer follows analyser (0) and analysis time (1).
            m_index = 2;
        }

        public override string Name
        {
            get { return EldaTec.Properties.Resources.String_TubePropertyName_ReviewedBy; }
        }

        public override string Value
        {
            get
            {
                if (TubeManage.Current == null)
                {
                    return string.Empty;
                }
                else
                {
                    return TubeManage.Current.AuditInfo.Reviewer;
                }
            }            
        }
    }

    /// <summary>
    /// 试管复查时间
    /// </summary>
    [Serializable]
    class CTG_TubeReviewedDate : CTG_TubeProperty
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CTG_TubeReviewedDate()
        {
            m_group = Enum_PropertyGroup.Enum_PropertyGroup_Conclusion;
            // Sits between reviewer (2) and review comment (4).
            m_index = 3;
        }

        public override string Name
        {
            get { return EldaTec.Properties.Resources.String_TubePropertyName_ReviewedDate; }
        }

        public override string Value
        {
            get
            {
                if (TubeManage.Current == null)
                {
                    return string.Empty;
                }
                else
                {
                    // Returned as stored in AuditInfo; unlike CTG_TubeTestTime, no formatting is
                    // applied here.
                    return TubeManage.Current.AuditInfo.ReviewTime;
                }
            }           
        }
    }

    /// <summary>
    /// 试管分析人
    /// </summary>
    [Serializable]
    class CTG_TubeAnalyzedBy : CTG_TubeProperty
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CTG_TubeAnalyzedBy()
        {
            m_group = Enum_PropertyGroup.Enum_PropertyGroup_Conclusion;
            // First in the Conclusion group.
            m_index = 0;
        }

        public override string Name
        {
            get { return EldaTec.Properties.Resources.String_TubePropertyName_AnalyzedBy; }
        }

        public override string Value
        {
            get
            {
                if (TubeManage.Current == null)
                {
                    return string.Empty;
                }
                else
                {
                    return TubeManage.Current.AuditInfo.Analyser;
                }
            }
        }
    }

    /// <summary>
    /// 试管分析时间
    /// </summary>
    [Serializable]
    class CTG_TubeAnalyzedDateTime : CTG_TubeProperty
    {
        public CTG_TubeAnalyzedDateTime()
        {
            m_group = Enum_PropertyGroup.Enum_PropertyGroup_Conclusion;
            m_index = 1;
        }

        public override string Name
        {
            get { return EldaTec.Properties.Resources.String_TubePropertyName_AnalyzedDateTime; }
        }

        public override string Value
        {
            get
            {
                if (TubeManage.Current == null)
                {
                    return string.Empty;
                }
                else
                {
                    return TubeManage.Current.AuditInfo.AnalysisTime;
                }
            }           
        }
    }

    /// <summary>
    /// 试管名
    /// </summary>
    [Serializable]
    class CTG_TubeName : CTG_TubeProperty
    {
        public CTG_TubeName()
        {
            m_group = Enum_PropertyGroup.Enum_PropertyGroup_Basic;
            // Tube name leads the Basic group.
            m_index = 0;
        }

        public override string Name
        {
            get { return EldaTec.Properties.Resources.String_TubePropertyName_Name; }
        }

        public override string Value
        {
            get
            {
                if (TubeManage.Current == null)
                {
                    return string.Empty;
                }
                else
                {
                    // Reads TubeInfo.Name, not this property's own Name, which is the resource
                    // caption.
                    return TubeManage.Current.TubeInfo.Name;
                }
            }            
        }
    }

    /// <summary>
    /// 试管样品编号
    /// </summary>
    [Serializable]
    class CTG_TubeSampleID : CTG_TubeProperty
    {
        public CTG_TubeSampleID()
        {
            m_group = Enum_PropertyGroup.Enum_PropertyGroup_Basic;
            m_index = 1;
        }

        public override string Name
        {
            get { return EldaTec.Properties.Resources.String_TubePropertyName_SampleID; }
        }

        public override string Value
        {
            get
            {
                if (TubeManage.Current == null)
                {
                    return string.Empty;
                }
                else
                {
                    // The sample number comes from the tube itself, not from TubeInfo.
                    return TubeManage.Current.SampleNO;
                }
            }           
        }
    }

    /// <summary>
    /// 试管操作员
    /// </summary>
    [Serializable]
    class CTG_TubeTestBy : CTG_TubeProperty
    {
        public CTG_TubeTestBy()
        {
            m_group = Enum_PropertyGroup.Enum_PropertyGroup_Basic;
            m_index = 2;
        }

        public override string Name
        {
            get { return EldaTec.Properties.Resources.String_TubePropertyName_TestedBy; }
        }

        public override string Value
        {
            get
            {
                if (TubeManage.Current == null)
                {
                    return string.Empty;
                }
                else
                {
                    return TubeManage.Current.TubeInfo.Operator;
                }
            }            
        }
    }

    /// <summary>
    /// 试管采样时间
    /// </summary>
    [Serializable]
    class CTG_TubeTestTime : CTG_TubeProperty
    {
        public CTG_TubeTestTime()
        {
            m_group = Enum_PropertyGroup.Enum_PropertyGroup_Basic;
            m_index = 3;
        }

        public override string Name
        {
            get { return EldaTec.Properties.Resources.String_TubePropertyName_TestedTime; }
        }

        public override string Value
        {
            get
            {
                // DateTime.MinValue is treated as having no test time and shows as empty.
                if (TubeManage.Current == null || TubeManage.Current.DateTime == DateTime.MinValue)
                {
                    return string.Empty;
                }
                else
                {
                    // Fixed year-month-day layout with a 24-hour clock and seconds.
                    return TubeManage.Current.DateTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }           
        }
    }
}
