namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{
    // ***********************************************************************
    /// <summary>
    /// Defines the transaction mode how the efeonlineserver handles channel specific database 
    /// transactions
    /// </summary>
    /// <seealso cref="System.Enum" />
    public enum ChannelTransactionMode
    {
        /// <summary>
        /// The none
        /// </summary>
        None            = 0 ,
        /// <summary>
        /// The manual transaction
        /// </summary>
        ManualTransaction = 1,
        /// <summary>
        /// The automatic transaction
        /// </summary>
        AutoTransaction = 2,
        /// <summary>
        /// The is transaction
        /// </summary>
        IsTransaction = ManualTransaction | AutoTransaction,
    }        
} 
