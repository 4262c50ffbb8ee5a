// Stand-in for nopCommerce's Nop.Core.Domain.Payments.PaymentStatus.
namespace Nop.Core.Domain.Payments;

/// <summary>
/// Payment status
/// </summary>
public enum PaymentStatus
{
    Pending = 10,
    Paid = 30
}
