/*
 * Shows a "New Job" dialog that gathers a job name, an optional address, a customer and one of
 * that customer's contacts, then asks the view model to create the job. Picking a customer clears
 * the chosen contact and loads that customer's contacts from the view model. The loaded list fills
 * the contact select. Create checks the name first and only then calls the view model. The dialog
 * closes with the new job as its Ok result only when a job comes back; otherwise it stays open.
 * The private fields hold all form state, and every event handler writes to them before the next
 * render reads them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components
{
    public class CreateJobDialog : ComponentBase
    {
        private string _name = string.Empty;
        /// <summary>
        /// Create always sets this and _hasNameError as a pair, so the name field shows the red
        /// state and the message together and clears both on the next attempt.
        /// </summary>
        private string? _nameError = null;
        private bool _hasNameError = false;
        private address? _address = null;
        private businessRecord? _customer = null;
        private contact? _contact = null;
        /// <summary>
        /// Always replaced with a new list rather than changed in place, so a render that is
        /// iterating the old list is never disturbed by a load that finishes.
        /// </summary>
        private List<contact> _customerContacts = new();
        private bool _creating = false;
        private bool _loadingContacts = false;

        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
        [Parameter] public JobManagerViewModel VM { get; set; } = default!;

        /// <summary>
        /// Runs after _customer has already been set by the picker callback. It resets the contact
        /// and its list first, so a stale contact from the previous customer can never be
        /// submitted. It returns early for a cleared customer, leaving the select disabled.
        /// </summary>
        private async Task OnCustomerChanged()
        {
            _contact = null;
            _customerContacts = new();
            _loadingContacts = false;

            if (_customer == null)
                return;
            // The captured customer lets the code tell later whether the user switched customers
            // while the contact request was still pending.
            var customer = _customer;
            _loadingContacts = true;
            try
            {
                var contacts = await VM.GetCustomerContactsAsync(customer);
                // Example: the user picks customer A, then customer B before A's contacts arrive.
                // When A's request finishes, _customer is B, so A's contacts are discarded and B's
                // own load fills the list.
                if (ReferenceEquals(customer, _customer))
                    _customerContacts = contacts.ToList();
            }
            finally
            {
                // Only the newest load clears the flag. A stale load leaves it alone, so a newer
                // pending load keeps showing "Loading contacts...". The finally block also clears
                // the flag when the request throws, so the select does not stay disabled.
                if (ReferenceEquals(customer, _customer))
                    _loadingContacts = false;
                // Re-renders once the load has settled, so the contact select picks up the new
                // list and enabled state even when the request failed.
                StateHasChanged();
            }
        }

        private void Cancel() => MudDialog.Cancel();

        private async Task Create()
        {
            _nameError = null;
            _hasNameError = false;

            // A name of only spaces counts as missing, for example "   ". In that case the view
            // model is never called and _creating stays false.
            if (string.IsNullOrWhiteSpace(_name))
            {
                _nameError = "Job name is required.";
                _hasNameError = true;
                return;
            }

            // While this is true both buttons are disabled, which blocks a second submit and a
            // cancel during the request. The Create button also shows a spinner.
            _creating = true;
            try
            {
                var job = await VM.CreateJobAsync(_name, _address, _customer!, _contact);
                // A null result keeps the dialog open with the entered values, so the user can
                // retry.
                if (job != null)
                    MudDialog.Close(DialogResult.Ok(job));
            }
            finally
            {
                // Runs even when CreateJobAsync throws, so the buttons are re-enabled.
                _creating = false;
            }
        }

        /// <summary>
        /// The sequence numbers are fixed literals tied to each source position, and Blazor's
        /// diffing relies on them staying the same across renders. Keep them unique within each
        /// builder when adding elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(2);
                title.AddComponentParameter(3, "Typo", Typo.h6);
                title.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, "New Job")));
                title.CloseComponent();
            }));
            builder.AddAttribute(6, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudStack>(7);
                content.AddComponentParameter(8, "Spacing", 3);
                content.AddComponentParameter(9, "Class", "pt-2");
                content.AddAttribute(10, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudTextField<string>>(11);
                    stack.AddComponentParameter(12, "Label", "Job Name");
                    stack.AddComponentParameter(13, "Required", true);
                    stack.AddComponentParameter(14, "AutoFocus", true);
                    stack.AddComponentParameter(15, "Error", _hasNameError);
                    stack.AddComponentParameter(16, "ErrorText", _nameError);
                    stack.AddComponentParameter(17, "Value", _name);
                    stack.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _name = value; }));
                    stack.CloseComponent();

                    stack.OpenComponent<AddressPicker>(20);
                    stack.AddComponentParameter(21, "Label", "Job Address");
                    stack.AddComponentParameter(22, "SelectedItem", _address);
                    stack.AddComponentParameter(23, "SelectedItemChanged", EventCallback.Factory.Create<address?>(this, value => { _address = value; }));
                    stack.CloseComponent();

                    stack.OpenComponent<CustomerPicker>(25);
                    stack.AddComponentParameter(26, "SelectedItem", _customer);
                    // The customer is stored before the contacts are loaded, because
                    // OnCustomerChanged reads _customer to decide whether to load and to detect
                    // later changes.
                    stack.AddComponentParameter(27, "SelectedItemChanged", EventCallback.Factory.Create<businessRecord?>(this, async value =>
                    {
                        _customer = value;
                        await OnCustomerChanged();
                    }));
                    stack.CloseComponent();

                    stack.OpenComponent<MudSelect<contact>>(29);
                    stack.AddComponentParameter(30, "Label", "Contact");
                    stack.AddComponentParameter(31, "Clearable", true);
                    // With no customer there are no contacts to choose from. During a load the
                    // list is about to be replaced, so the select stays locked until the load
                    // finishes.
                    stack.AddComponentParameter(32, "Disabled", _customer == null || _loadingContacts);
                    stack.AddComponentParameter(33, "Value", _contact);
                    stack.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<contact?>(this, value => { _contact = value; }));
                    stack.AddAttribute(35, "ChildContent", (RenderFragment)(items =>
                    {
                        // This placeholder is disabled so it cannot be chosen as a contact; it
                        // only shows while the loading flag is set.
                        if (_loadingContacts)
                        {
                            items.OpenComponent<MudSelectItem<contact>>(36);
                            items.AddComponentParameter(37, "Disabled", true);
                            items.AddAttribute(38, "ChildContent", (RenderFragment)(text => text.AddContent(39, "Loading contacts...")));
                            items.CloseComponent();
                        }
                        foreach (var c in _customerContacts)
                        {
                            items.OpenComponent<MudSelectItem<contact>>(40);
                            items.AddComponentParameter(41, "Value", c);
                            items.AddAttribute(42, "ChildContent", (RenderFragment)(text => text.AddContent(43, c.name)));
                            items.CloseComponent();
                        }
                    }));
                    stack.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(44, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(45);
                actions.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddComponentParameter(47, "Disabled", _creating);
                actions.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, "Cancel")));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(51);
                actions.AddComponentParameter(52, "Color", Color.Primary);
                actions.AddComponentParameter(53, "Variant", Variant.Filled);
                actions.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Create));
                actions.AddComponentParameter(55, "Disabled", _creating);
                actions.AddAttribute(56, "ChildContent", (RenderFragment)(button =>
                {
                    if (_creating)
                    {
                        button.OpenComponent<MudProgressCircular>(57);
                        button.AddComponentParameter(58, "Class", "ms-n1");
                        button.AddComponentParameter(59, "Size", Size.Small);
                        button.AddComponentParameter(60, "Indeterminate", true);
                        button.CloseComponent();

                        button.OpenComponent<MudText>(62);
                        button.AddComponentParameter(63, "Class", "ms-2");
                        button.AddAttribute(64, "ChildContent", (RenderFragment)(text => text.AddContent(65, "Creating...")));
                        button.CloseComponent();
                        return;
                    }
                    button.OpenComponent<MudText>(66);
                    button.AddAttribute(67, "ChildContent", (RenderFragment)(text => text.AddContent(68, "Create")));
                    button.CloseComponent();
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
