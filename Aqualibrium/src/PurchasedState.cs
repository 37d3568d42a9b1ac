/*
 * A purchase flag whose default value, Unknown, makes IsTrialMode start a query.
 */
using Sce.PlayStation.Core;

namespace Aqualibrium
{
    public enum PurchasedState { Unknown, Yes, No }
    
}
