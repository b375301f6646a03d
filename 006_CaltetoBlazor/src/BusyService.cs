/*
 * Counts nested busy periods: IsBusy holds while any SetBusy lacks its matching SetIdle, and
 * OnChange fires after every call, even at zero. While brackets a task with that pair, even when
 * the task faults.
 */
using Microsoft.AspNetCore.Components;
using System;

namespace Calteto.Blazor;

public class BusyService
{
    private int _count;

    public bool IsBusy => _count > 0;

    public event Action? OnChange;

    public void SetBusy()
    {
        _count++;
        OnChange?.Invoke();
    }

    public void SetIdle()
    {
        if (_count > 0)
        {
            _count--;
        }

        OnChange?.Invoke();
    }

    public async Task While(Func<Task> work)
    {
        await While(work.Invoke());
    }

    public async Task While(Task work)
    {
        SetBusy();

        try
        {
            await work;
        }
        finally
        {
            SetIdle();
        }
    }

}
