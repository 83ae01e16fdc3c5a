/*
 * Six comparison operators, each tagged with its symbol through Description; their values run from
 * 0 to 5.
 */
using System.ComponentModel;

namespace Ionic
{
    internal enum ComparisonOperator
    {
        [Description(">")]GreaterThan=0,
        [Description(">=")]GreaterThanOrEqualTo,
        [Description("<")] LesserThan,
        [Description("<=")]LesserThanOrEqualTo,
        [Description("=")] EqualTo,
        [Description("!=")]NotEqualTo
    }
}
