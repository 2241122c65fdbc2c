using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;

namespace Common.Client;

// a Radzen validator whose Validator judges the field and whose text is L's text for the result's key
public class CommonCustomValidator : ValidatorBase
{
    [Inject] L L { get; set; } = default!;
    [Parameter] public Func<IRadzenFormComponent, ValidationResult> Validator { get; set; } = default!;
    [Parameter] public override string Text { get; set; } = "";

    protected override bool Validate(IRadzenFormComponent component)
    {
        var res = Validator(component);
        // Text is set on every run, valid or not. A key that L lacks shows as the key itself.
        Text = L.S(res.Key);
        return res.Valid;
    }
}
