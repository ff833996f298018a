// Starts the stand-in server with the tests' own data file (dates relative to today) and drives Debian's
// chromium through playwright-core. npm's pretest builds the client for the PROD environment.
import { spawn } from 'node:child_process';
import { mkdtempSync, writeFileSync } from 'node:fs';
import { tmpdir } from 'node:os';
import { join } from 'node:path';
import { chromium } from 'playwright-core';

export const base = 'http://127.0.0.1:5123';
export const version = '9.9.9';

const pad = n => String(n).padStart(2, '0');
const day = (monthOffset, d) => {
    const now = new Date();
    const date = new Date(now.getFullYear(), now.getMonth() + monthOffset, d, 12, 30);
    return `${date.getFullYear()}-${pad(date.getMonth() + 1)}-${pad(date.getDate())}T12:30:00`;
};
const invoice = (n, monthOffset, d, account, practitioner = 'Dr Test') =>
    ({ invoiceNumber: n, invoiceDate: day(monthOffset, d), account, caseNumber: 'C-' + n, practitionerName: practitioner, caseIdentifier: 'ID-' + n });
const user = (username, roles, groupId, access = true) =>
    ({ username, password: username, firstName: 'Ana', lastName: 'Lopez', email: username + '@example.test', roles, groupId, access });
const all = ['BillingPortal.DefaultAccess', 'BillingPortal.Invoices.AccessAllClientsAndGroups'];

// Last month: 4 invoices in group 1, one in group 2, 1001 in group 3; this month: one in group 1.
const data = {
    clientGroups: [
        { groupId: 1, name: 'Groupe Un', accounts: ['A-1', 'A-2'] },
        { groupId: 2, name: 'Groupe Deux', accounts: ['B-1'] },
        { groupId: 3, name: 'Groupe Gros', accounts: ['BIG-1'] }
    ],
    users: [user('admin', all, null), user('client', ['BillingPortal.DefaultAccess'], 1),
        user('noaccess', ['BillingPortal.DefaultAccess'], 1, false), user('norole', [], 1)],
    invoices: [invoice('PM-1', -1, 2, 'A-1', 'Dr Zoe'), invoice('PM-2', -1, 5, 'A-2'), invoice('PM-3', -1, 9, 'A-1'),
        invoice('PM-4', -1, 12, 'A-2'), invoice('PM-5', -1, 15, 'B-1'), invoice('CM-1', 0, 1, 'A-1'),
        ...Array.from({ length: 1001 }, (_, i) => invoice('BIG-' + i, -1, 20, 'BIG-1'))]
};

let server;
export let browser;

export async function startAll() {
    const dataFile = join(mkdtempSync(join(tmpdir(), 'billing-')), 'data.json');
    writeFileSync(dataFile, JSON.stringify(data));
    server = spawn('dotnet', ['run', '--no-build', '--project', '../../stubs/Lorlaren.Billing.Server', '--',
        '--Urls=' + base, '--DataFile=' + dataFile, '--Version=' + version],
        { stdio: 'ignore' });
    for (let i = 0; i < 120; i++) {
        try { if ((await fetch(base + '/api/settings/version')).ok) break; } catch { }
        await new Promise(r => setTimeout(r, 500));
    }
    browser = await chromium.launch({ executablePath: '/usr/bin/chromium', headless: true,
        args: ['--no-sandbox', '--disable-gpu', '--disable-quic', '--no-first-run', '--disable-background-networking', '--disable-component-update', '--disable-sync'] });
}

export async function stopAll() {
    await browser?.close();
    server?.kill();
}

/** A fresh browser page (empty localStorage) on /invoices, signed in as the user through the realm's form. */
export async function signIn(username, { locale = 'fr-FR', before } = {}) {
    const context = await browser.newContext({ locale, acceptDownloads: true });
    const page = await context.newPage();
    await before?.(page);
    await page.goto(base + '/invoices');
    await page.fill('input[name=username]', username);
    await page.fill('input[name=password]', username);
    await page.click('button[type=submit]');
    await page.waitForURL(/\/(invoices|access-denied)$/, { timeout: 60000 });
    return page;
}

/** Waits for the grid to show these invoice numbers, in this order. */
export async function rows(page, ...numbers) {
    await page.waitForFunction(expected => [...document.querySelectorAll('.k-master-row td:first-child')]
        .map(x => x.textContent.trim()).join() === expected, numbers.join(), { timeout: 20000 });
}
