/*
 * UnscramblerX model types, numbered 0 to 6 in declaration order, so inserting a member renumbers
 * the later ones. Description gives each member a readable label.
 */
using System;
using System.ComponentModel;
using CALREFEN.Extensions;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core
{
    public enum UnscramblerXModelType
    {
        [Description("Full")]
        Full,
        [Description("Compact")]
        Compact,
        [Description("Mini")]
        Mini,
        [Description("Micro")]
        Micro,
        [Description("Full with Inliers")]
        FullWithInliers,
        [Description("Full without Inliers")]
        FullWithoutInliers,
        [Description("Short")]
        Short
    }
}
