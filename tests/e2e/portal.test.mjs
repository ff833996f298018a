// End-to-end tests of what a user does in the portal, in the browser, against the stand-in server.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { base, version, startAll, stopAll, signIn, rows } from './support.mjs';

before(startAll, { timeout: 120000 });
after(stopAll);

const T = { timeout: 90000 };
const period = (page, label) => page.selectOption('.date-filters select', { label });
const account = (page, label) => page.selectOption('select.filter-component:not(.groups-filter)', { label });
const group = (page, label) => page.selectOption('select.groups-filter', { label });
const openUserMenu = page => page.click('.lorlaren-sidebar > .user-info > .user-profile');

test('start: the server hosts the client, which stores the PROD log level and renders the frame', T, async () => {
    const page = await signIn('client');
    await page.waitForSelector('.lorlaren-page .k-grid');
    assert.equal(await page.evaluate(() => localStorage.getItem('LogLevel')), 'Warning');
    assert.equal(await page.evaluate(() => AppVersion.Current()), version);
    await page.context().close();
});

test('sign in shows the user in the menu; a wrong password is refused; logout ends the session', T, async () => {
    const context = await (await signIn('admin')).context();
    const page = context.pages()[0];
    await page.waitForSelector('.user-info .user-display-name:text-is("Ana L.")');
    assert.equal(await page.textContent('.user-info .user-login-name'), 'admin');
    await openUserMenu(page);
    await page.click('.user-menu >> text=Se déconnecter');
    await page.waitForURL(/authentication\/logged-out/);
    await page.goto(base + '/invoices');
    await page.fill('input[name=username]', 'admin');
    await page.fill('input[name=password]', 'wrong');
    await page.click('button[type=submit]');
    await page.waitForSelector('text=Invalid username or password.');
    await context.close();
});

test('access: without the DefaultAccess role, or refused by the server, the user lands on access-denied', T, async () => {
    for (const name of ['norole', 'noaccess']) {
        const page = await signIn(name);
        await page.waitForSelector('h1:has-text("Accès refusé")');
        assert.match(page.url(), /access-denied$/);
        await page.context().close();
    }
});

test('search of a user limited to a group: accounts, general search, clear, periods, custom dates, no rows', T, async () => {
    const page = await signIn('client');
    assert.equal(await page.locator('select.groups-filter').count(), 0);
    await rows(page, 'PM-4', 'PM-3', 'PM-2', 'PM-1');
    await account(page, 'A-1');
    await rows(page, 'PM-3', 'PM-1');
    await page.fill('.advanced-search-bar input', 'Zoe');
    await page.press('.advanced-search-bar input', 'Enter');
    await rows(page, 'PM-1');
    await page.click('.advanced-search-bar .clear-filter');
    await rows(page, 'PM-3', 'PM-1');
    await page.fill('.advanced-search-bar input', 'PM-3');
    await page.press('.advanced-search-bar input', 'Tab');
    await rows(page, 'PM-3');
    await page.click('.advanced-search-bar .clear-filter');
    await period(page, 'Mois en cours');
    await rows(page, 'CM-1');
    await period(page, 'Toutes les dates');
    await rows(page, 'CM-1', 'PM-3', 'PM-1');
    assert.ok(await page.isDisabled('.date-picker input >> nth=1'));
    await page.click('.date-picker label >> nth=1');
    await page.waitForSelector('.date-picker input:enabled');
    const pm1 = await page.textContent('.k-master-row:last-child td:nth-child(2)');
    await page.fill('.date-picker input >> nth=1', pm1.slice(0, 10));
    await rows(page, 'PM-1');
    await page.fill('.advanced-search-bar input', 'zzz');
    await page.press('.advanced-search-bar input', 'Enter');
    await page.waitForSelector('.k-grid-norecords:has-text("Aucune facture ne correspond à la recherche.")');
    await page.context().close();
});

test('search of an all-clients user: groups, accounts, sorting, paging, loading overlay', T, async () => {
    const page = await signIn('admin', { before: p => p.route('**/api/invoices/search', async route => {
        await new Promise(r => setTimeout(r, 800));
        await route.continue();
    }) });
    await page.waitForSelector('.k-loader-container');
    await page.waitForSelector('select.groups-filter option >> nth=3', { state: 'attached' });
    assert.deepEqual(await page.locator('select.groups-filter option').allTextContents(), ['Tous les clients', 'Groupe Un', 'Groupe Deux', 'Groupe Gros']);
    assert.ok(await page.isDisabled('select.filter-component:not(.groups-filter)'));
    await page.waitForSelector('.k-pager-info:has-text("1 / 11")');
    await page.click('.k-pager-next');
    await page.waitForSelector('.k-pager-info:has-text("2 / 11")');
    await group(page, 'Groupe Deux');
    await rows(page, 'PM-5');
    assert.deepEqual(await page.locator('select.filter-component:not(.groups-filter) option').allTextContents(), ['B-1']);
    await group(page, 'Groupe Un');
    await rows(page, 'PM-4', 'PM-3', 'PM-2', 'PM-1');
    await page.click('th:has-text("N° de facture")');
    await rows(page, 'PM-1', 'PM-2', 'PM-3', 'PM-4');
    await page.context().close();
});

test('download one invoice as a PDF named from Content-Disposition', T, async () => {
    const page = await signIn('client');
    await rows(page, 'PM-4', 'PM-3', 'PM-2', 'PM-1');
    const [download] = await Promise.all([page.waitForEvent('download'), page.click('.k-master-row >> nth=0 >> .link-button >> nth=0')]);
    assert.equal(download.suggestedFilename(), 'PM-4.pdf');
    const chunks = [];
    for await (const chunk of await download.createReadStream()) chunks.push(chunk);
    assert.equal(Buffer.concat(chunks).subarray(0, 5).toString(), '%PDF-');
    await page.context().close();
});

test('download all matching invoices as a ZIP; over 1000 a warning window instead', T, async () => {
    const page = await signIn('admin');
    await page.waitForSelector('.k-pager-info:has-text("1 / 11")');
    await page.click('.download-button:enabled');
    await page.waitForSelector('.k-window:has-text("Trop de factures")');
    await page.click('.k-window >> text=Fermer');
    await page.waitForSelector('.k-window', { state: 'detached' });
    await group(page, 'Groupe Un');
    await rows(page, 'PM-4', 'PM-3', 'PM-2', 'PM-1');
    const [download] = await Promise.all([page.waitForEvent('download'), page.click('.download-button:enabled')]);
    assert.equal(download.suggestedFilename(), 'invoices.zip');
    await page.context().close();
});

test('page frame: side menu with the Invoices link, collapse, footer version', T, async () => {
    const page = await signIn('client');
    const link = page.locator('.nav-menu a.nav-link');
    assert.equal(await link.textContent(), 'Factures');
    assert.match(await link.getAttribute('class'), /active/);
    await page.click('.navbar-toggler');
    await page.waitForSelector('.lorlaren-sidebar.collapsed');
    assert.equal(await page.textContent('.footer .version'), 'v' + version);
    await page.context().close();
});

test('user menu: dark theme kept in localStorage, language change with confirmation and reload', T, async () => {
    const page = await signIn('client');
    await openUserMenu(page);
    await page.click('.user-menu >> text=Thème');
    await page.click('.user-menu >> text=Sombre');
    await page.waitForSelector('html[data-theme=dark]');
    assert.equal(await page.evaluate(() => localStorage.getItem('DisplayMode')), 'dark');
    await page.click('.user-menu >> text=Langue');
    await page.click('.user-menu >> text=English');
    await page.click('.k-window >> text=Oui');
    await page.waitForSelector('.page-title:has-text("Invoices")');
    assert.equal(await page.evaluate(() => localStorage.getItem('UserCulture')), 'en');
    await page.context().close();
});

test('session lost: a 401 shows the disconnected bar, the next poll shows the reconnected bar', T, async () => {
    const page = await signIn('client');
    await rows(page, 'PM-4', 'PM-3', 'PM-2', 'PM-1');
    await page.route('**/api/invoices/search', route => route.fulfill({ status: 401 }), { times: 1 });
    await period(page, 'Mois en cours');
    const link = page.locator('.message-bar a.link');
    await link.waitFor();
    assert.match(await link.getAttribute('href'), /authentication\/login\?returnUrl=/);
    assert.match(await link.textContent(), /session a expiré/);
    await page.waitForSelector('.reconnected-bar', { timeout: 20000 });
    await page.context().close();
});

test('errors: a failed invoice read shows the error bar with its message; a click hides it', T, async () => {
    const page = await signIn('client');
    await rows(page, 'PM-4', 'PM-3', 'PM-2', 'PM-1');
    await page.route('**/api/invoices/search', route => route.fulfill({ status: 500 }));
    await period(page, 'Mois en cours');
    await page.waitForSelector('.error-bar:has-text("(500)")');
    await page.click('.error-bar');
    await page.waitForSelector('.error-bar', { state: 'detached' });
    await page.context().close();
});

test('new version: a server version other than the page\'s shows the update bar', T, async () => {
    const page = await signIn('client', { before: p => p.route('**/api/settings/version', route => route.fulfill({ json: '10.0.0' })) });
    await page.waitForSelector('.update-bar:has-text("nouvelle version")');
    await page.context().close();
});

test('texts come from the JSON resources of the browser\'s language, fetched with ?v= the version', T, async () => {
    const urls = [];
    const page = await signIn('client', { locale: 'en-US', before: p => p.on('request', r => urls.push(r.url())) });
    await page.waitForSelector('th:has-text("Invoice no.")');
    assert.equal(await page.textContent('.page-title'), 'Invoices');
    assert.ok(urls.includes(`${base}/resources/Invoices.en.json?v=${version}`));
    assert.ok(urls.includes(`${base}/_content/Lorlaren.SharedUI.Blazor/resources/UserComponent.en.json?v=${version}`));
    await page.context().close();
});
