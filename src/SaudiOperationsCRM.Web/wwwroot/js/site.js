/* Behaviours the markup relies on: auto-submitting selects, confirmations, repeatable form rows
   and the Users permission matrix. */
document.addEventListener('change', e => {
    const el = e.target;
    if (el.matches('select[data-autosubmit]')) el.form.requestSubmit();
    if (el.matches('table.matrix input[data-role][data-permission]')) {
        const body = new URLSearchParams({ role: el.dataset.role, permission: el.dataset.permission, grant: el.checked,
            __RequestVerificationToken: document.querySelector('input[name=__RequestVerificationToken]').value });
        fetch(el.closest('table').dataset.url || '/Users/SetPermission',
              { method: 'POST', body, headers: { 'X-Requested-With': 'XMLHttpRequest' } })
            .then(r => r.ok ? null : r.json().catch(() => ({ detail: r.statusText }))
                .then(p => Promise.reject(new Error(p.detail))))
            .catch(err => { el.checked = !el.checked; alert(err.message); });
    }
});
document.addEventListener('submit', e => {
    const msg = e.target.dataset.confirm;
    if (msg && !confirm(msg)) e.preventDefault();
});
document.addEventListener('click', e => {
    const btn = e.target.closest('[data-add-row]');
    if (!btn) return;
    const key = btn.dataset.addRow, rows = document.querySelector(`[data-rows="${key}"]`);
    const html = document.querySelector(`template[data-row-template="${key}"]`).innerHTML;
    rows.insertAdjacentHTML('beforeend', html.replaceAll('__i__', rows.children.length));
});
