/*
 * Declares the checkout rules with FluentValidation. The payment type must be a defined enum value
 * and the amount must be positive. The customer and the card must be present, each with its
 * required fields. Nested rules run only when the parent object exists, so a missing customer or
 * card yields one error under its own key instead of one error per field.
 */
using FluentValidation;
using GatewayCheckout.Api.backend.Models.Requests;

namespace GatewayCheckout.Api.backend.Models.Validators;

/// <summary>
/// The rules a checkout must meet before any gateway call. Errors are keyed by field, such as
/// "Customer.Email" or "Card.Number".
/// </summary>
public class CheckoutViewModelValidator : AbstractValidator<CheckoutViewModel>
{
    public CheckoutViewModelValidator()
    {
        // Zero is not a defined payment type, so a posted 0 fails IsInEnum; the tests use 1 for
        // credit and 2 for debit.
        RuleFor(x => x.PaymentType)
            .NotNull().WithMessage("Informe a forma de pagamento.")
            .IsInEnum().WithMessage("Forma de pagamento inválida.");

        // GreaterThan(0) rejects zero and negatives, so an amount of 0.00 fails as well.
        RuleFor(x => x.Amount)
            .NotNull().WithMessage("Informe o valor do pagamento.")
            .GreaterThan(0).WithMessage("O valor do pagamento deve ser maior que zero.");

        RuleFor(x => x.Customer).NotNull().WithMessage("Informe os dados do cliente.");
        When(x => x.Customer is not null, () =>
        {
            RuleFor(x => x.Customer!.Name).NotEmpty().WithMessage("Informe o nome do cliente.");
            RuleFor(x => x.Customer!.Email)
                .NotEmpty().WithMessage("Informe o e-mail do cliente.")
                .EmailAddress().WithMessage("E-mail inválido.");
            RuleFor(x => x.Customer!.Document).NotEmpty().WithMessage("Informe o documento do cliente.");
        });

        RuleFor(x => x.Card).NotNull().WithMessage("Informe os dados do cartão.");
        When(x => x.Card is not null, () =>
        {
            RuleFor(x => x.Card!.Number).NotEmpty().WithMessage("Informe o número do cartão.");
            RuleFor(x => x.Card!.HolderName).NotEmpty().WithMessage("Informe o nome impresso no cartão.");
            RuleFor(x => x.Card!.ExpirationMonth)
                .NotNull().WithMessage("Informe o mês de validade do cartão.")
                .InclusiveBetween(1, 12).WithMessage("Mês de validade inválido.");
            // The year only has to be present; unlike the month, it has no range check and no
            // check against the current date.
            RuleFor(x => x.Card!.ExpirationYear).NotNull().WithMessage("Informe o ano de validade do cartão.");
            RuleFor(x => x.Card!.SecurityCode).NotEmpty().WithMessage("Informe o código de segurança do cartão.");
        });
    }
}
