// The tree web part in headless Chromium on the example host (example/run.sh)
const { test, before, after } = require('node:test');
const assert = require('node:assert');
const { execFileSync } = require('node:child_process');
const path = require('node:path');
const { chromium } = require('playwright-core');

const top = path.resolve(__dirname, '..', '..');
const url = 'http://127.0.0.1:8480';
const shots = process.env.SCREENSHOTS || path.join(top, 'example', 'site', 'logs');
let browser;

before(async () => {
    execFileSync('bash', ['example/run.sh'], { cwd: top, env: { ...process.env, SHAREPOINT_FARM_FILE: '' } });
    browser = await chromium.launch({ executablePath: '/usr/bin/chromium', args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update', '--disable-sync'] });
});

after(async () => {
    await browser.close();
    execFileSync('bash', ['-c', 'kill $(cat example/site/pids)'], { cwd: top });
});

// The web part page as a user, with the tree shown (without a licence one page in 16 is the placeholder)
async function open(user) {
    const context = await browser.newContext({ httpCredentials: { username: user, password: user } });
    const page = await context.newPage();
    await page.goto(url + '/default.aspx');
    await shown(page);
    return page;
}

const shown = async (page) => {
    for (let i = 0; i < 20 && !(await page.locator('.jalneraNavTV').count()); i++) await page.reload();
    await loaded(page);
};

const loaded = (page) => page.waitForFunction(() => document.querySelector('.jalneraNavTV .jstree-anchor') && !document.querySelector('.jalneraNavTV .jstree-loading'));
const titles = (page) => page.locator('.jalneraNavTV .jstree-anchor:visible').allInnerTexts();
const node = (page, title) => page.locator('.jalneraNavTV .jstree-node').filter({ has: page.locator(':scope > .jstree-anchor', { hasText: title }) }).first();
const service = (page, call, body) => page.evaluate(([call, body]) => body
    ? fetch('/_vti_bin/jalneraNav/TreeViewService.svc/' + call, { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify(body) })
    : fetch('/_vti_bin/jalneraNav/TreeViewService.svc/' + call), [call, body]);
const wp = 'g_e2c5a467_7e70_4718_9b06_26c16e2c7ef4';

test('the tree shows for users with different settings', async () => {
    const admin = await open('admin');
    assert.deepStrictEqual(await titles(admin), ['HR', 'IT', 'Documents', 'Tasks']);
    await admin.screenshot({ path: path.join(shots, 'tree-admin.png') });

    await service(admin, 'SetConfig', { id: wp, config: { ShowTopWeb: true, ShowQuickNav: true } });
    const reader = await open('reader');
    assert.deepStrictEqual(await titles(reader), ['Portal', 'Home', 'Help', 'HR', 'IT', 'Documents', 'Tasks']);
    await reader.screenshot({ path: path.join(shots, 'tree-reader.png') });
    await service(admin, 'SetConfig', { id: wp, config: { ShowTopWeb: false, ShowQuickNav: false } });
    await admin.context().close();
    await reader.context().close();
});

test('an opened node shows its children and is still open after a reload', async () => {
    const page = await open('editor');
    await node(page, 'HR').locator(':scope > .jstree-ocl').click();
    await page.waitForSelector('text=Jobs');
    assert.deepStrictEqual(await titles(page), ['HR', 'Jobs', 'Policies', 'IT', 'Documents', 'Tasks']);

    await page.reload();
    await shown(page);
    assert.deepStrictEqual(await titles(page), ['HR', 'Jobs', 'Policies', 'IT', 'Documents', 'Tasks']);
    await page.screenshot({ path: path.join(shots, 'tree-reopened.png') });

    const closed = page.waitForResponse((r) => r.url().includes('/CloseNode'));
    await node(page, 'HR').locator(':scope > .jstree-ocl').click();
    await closed;
    await page.context().close();
});

test('in filter mode a clicked node is filtered and hidden after leaving it', async () => {
    const page = await open('admin');
    await page.click('.jalneraNavTVTBBtn-filter');
    await loaded(page);
    const filtered = page.waitForResponse((r) => r.url().includes('/Filter?'));
    await node(page, 'IT').locator(':scope > .jstree-anchor').click();
    await filtered;
    await page.screenshot({ path: path.join(shots, 'tree-filtermode.png') });

    await page.click('.jalneraNavTVTBBtn-filter');
    await page.waitForFunction(() => document.querySelectorAll('.jalneraNavTV .jstree-anchor').length === 3);
    assert.deepStrictEqual(await titles(page), ['HR', 'Documents', 'Tasks']);

    await page.click('.jalneraNavTVTBBtn-clearfilter');
    await page.waitForFunction(() => document.querySelectorAll('.jalneraNavTV .jstree-anchor').length === 4);
    await page.context().close();
});

test('the settings dialog saves a change that shows in the tree', async () => {
    const page = await open('admin');
    await page.click('.jalneraNavTVTBBtn-settings');
    const dialog = page.frameLocator('.jalneraNavSettingsDialog iframe');
    await dialog.locator('select[name="Settings$lbMode"]').waitFor();
    await page.screenshot({ path: path.join(shots, 'settings-dialog.png') });

    await dialog.locator('select[name="Settings$lbMode"]').selectOption('1');
    await dialog.locator('.jalneraNavSettingsButtons input').click();
    await page.waitForSelector('.jalneraNavSettingsDialog', { state: 'detached' });
    await page.waitForSelector('text=Team');
    assert.deepStrictEqual((await titles(page)).slice(-1), ['Team']);
    await page.screenshot({ path: path.join(shots, 'tree-after-settings.png') });

    await service(page, 'SetConfig', { id: wp, config: { Mode: '0' } });
    await page.context().close();
});

// Drags a node onto the upper edge of another node: before it, among the same siblings
async function drag(page, title, before) {
    const from = await node(page, title).locator(':scope > .jstree-anchor').boundingBox();
    const to = await node(page, before).locator(':scope > .jstree-anchor').boundingBox();
    await page.mouse.move(from.x + 10, from.y + from.height / 2);
    await page.mouse.down();
    await page.mouse.move(from.x + 20, from.y + from.height / 2, { steps: 5 });
    await page.mouse.move(to.x + 10, to.y + 2, { steps: 10 });
    await page.mouse.up();
}

test('a user whom AllowSort allows drags a node among its siblings', async () => {
    const admin = await open('admin');
    const sorted = admin.waitForResponse((r) => r.url().includes('/Sort?'));
    await drag(admin, 'Tasks', 'HR');
    await sorted;
    await admin.reload();
    await shown(admin);
    assert.deepStrictEqual(await titles(admin), ['Tasks', 'HR', 'IT', 'Documents']);
    await admin.screenshot({ path: path.join(shots, 'tree-sorted.png') });
    await admin.click('.jalneraNavTVTBBtn-clearsort');
    await admin.waitForFunction(() => document.querySelector('.jalneraNavTV .jstree-anchor').textContent === 'HR');

    await service(admin, 'SetConfig', { id: wp, config: { AllowSort: 1 } });
    const reader = await open('reader');
    await drag(reader, 'Tasks', 'HR');
    await reader.waitForTimeout(500);
    assert.deepStrictEqual(await titles(reader), ['HR', 'IT', 'Documents', 'Tasks']);
    await service(admin, 'SetConfig', { id: wp, config: { AllowSort: 3 } });
    await admin.context().close();
    await reader.context().close();
});

test('the embed code shows the tree in a frame sized to it', async () => {
    const admin = await open('admin');
    const settings = await (await admin.request.get(url + '/_layouts/15/jalneraNav/TreeViewSettings.aspx?wpid=' + wp)).text();
    const code = settings.match(/IFrame Embed Code:\s*-+\s*([\s\S]*?)\s*-{10,}/)[1]
        .replace(/&lt;/g, '<').replace(/&gt;/g, '>').replace(/&#39;/g, "'").replace(/&quot;/g, '"').replace(/&amp;/g, '&');
    const page = admin;
    let frame;
    for (let i = 0; i < 20; i++) {
        await page.setContent('<html><body>' + code + '</body></html>');
        frame = page.frameLocator('iframe');
        await frame.locator('[id^="TVMain"]').waitFor({ state: 'attached' });
        if (await frame.locator('.jalneraNavTV').count()) break;
    }
    const height = () => page.evaluate(() => document.querySelector('iframe').style.height);
    await page.waitForFunction(() => document.querySelector('iframe').style.height !== '200px');
    const closed = await height();
    await frame.locator('.jstree-node:has(> .jstree-anchor:text("HR")) > .jstree-ocl').click();
    await page.waitForFunction((h) => document.querySelector('iframe').style.height !== h, closed);
    assert.ok(parseInt(await height()) > parseInt(closed));
    await page.screenshot({ path: path.join(shots, 'tree-embedded.png') });
    const closing = page.waitForResponse((r) => r.url().includes('/CloseNode'));
    await frame.locator('.jstree-node:has(> .jstree-anchor:text("HR")) > .jstree-ocl').click();
    await closing;
    await page.context().close();
});

test("a web's node opens that web's page with the node selected", async () => {
    const page = await open('admin');
    await service(page, 'SetConfig', { id: wp, config: { RootWeb: '0' } });
    await page.reload();
    await shown(page);
    await node(page, 'HR').locator(':scope > .jstree-anchor').click();
    await page.waitForURL(url + '/hr/');
    await shown(page);
    assert.deepStrictEqual(await page.locator('.jalneraNavTV .jstree-clicked').allInnerTexts(), ['HR']);
    await page.screenshot({ path: path.join(shots, 'tree-web-page.png') });
    await service(page, 'SetConfig', { id: wp, config: { RootWeb: '1' } });
    await page.context().close();
});
