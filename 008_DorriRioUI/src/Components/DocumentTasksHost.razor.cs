/*
 * Hosts the task page for one document. It creates a task workbench for the document and
 * repository it is given, and keeps that workbench across parameter updates while they stay the
 * same. It disposes the workbench when the document changes or goes away, and when the host itself
 * is disposed.
 */
using System;
using DorriRio.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dorririo.UI.Tasks;
using Calteto.Repository;

namespace Dorririo.UI.Components
{
    public class DocumentTasksHost : ComponentBase, IDisposable
    {
        private WebTaskWorkbench? _screen;
        private string? _documentId;
        private IRepository? _repository;

        [Parameter] public bool ShowSave { get; set; } = true;
        [Parameter] public IDocument? Document { get; set; }
        [Parameter] public IRepository? Repository { get; set; }
        [Inject] public IServiceProvider? Services { get; set; }

        protected override void OnParametersSet()
        {
            // With no document, or a document whose id is blank, any existing workbench is
            // released and nothing renders.
            if (Document == null || string.IsNullOrWhiteSpace(Document.Id))
            {
                Release();
                return;
            }

            // The same document id and the same repository instance keep the existing workbench,
            // so only the ShowSave setting is updated.
            if (_screen != null && _documentId == Document.Id && ReferenceEquals(_repository, Repository))
            {
                _screen.ShowSave = ShowSave;
                return;
            }

            // The old workbench is disposed before the new one is created, so at most one
            // workbench per host is alive.
            Release();
            _documentId = Document.Id;
            _repository = Repository;
            _screen = WebTaskWorkbench.ForDocument(Services, Document, Repository);
            _screen.ShowSave = ShowSave;
        }

        private void Release()
        {
            _screen?.Dispose();
            _screen = null;
            _documentId = null;
            _repository = null;
        }

        public void Dispose() => Release();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_screen != null)
            {
                builder.OpenComponent<TasksPage>(0);
                builder.AddComponentParameter(1, "VM", _screen);
                builder.CloseComponent();
            }
        }
    }
}
