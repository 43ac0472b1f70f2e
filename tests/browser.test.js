// The manage page and FAScripts.js on the list form, in Debian's chromium driven by
// playwright-core, against the site that `bash run.sh test` serves.
const { test, before, after, beforeEach } = require('node:test');
const assert = require('node:assert');
const fs = require('node:fs');
const path = require('node:path');
const { chromium } = require('playwright-core');

const site = process.env.FIELDUPDATER_URL, siteFile = process.env.FIELDUPDATER_SITE;
const orders = '{c2a7e9d4-1b3f-4e6a-8d5c-9f0b1a2c3d02}';
const manage = `${site}/_layouts/ManageFieldAssociations.aspx?List=${orders}`;
const oracle = { txtConnectionString: 'Data Source=' + path.join(path.dirname(siteFile), 'oracle.db'), txtTableName: 'PRODUCTS', txtSourceColumn: 'NAME' };
let browser, page, sampleSite;

before(async () => {
    sampleSite = fs.readFileSync(path.join(__dirname, '../stubs/site/site.xml'));
    browser = await chromium.launch({ executablePath: '/usr/bin/chromium', args: ['--no-sandbox', '--disable-background-networking'] });
});
after(() => browser.close());
beforeEach(async () => {
    fs.writeFileSync(siteFile, sampleSite);
    page = await browser.newPage();
    await page.goto(manage);
});

const grid = () => page.$$eval('#gvDefinitions tr', rows => rows.slice(1).map(row => [...row.cells].slice(0, 4).map(cell => cell.textContent).join('|')));

async function edit(row) {
    await Promise.all([page.waitForNavigation(), page.click(`#gvDefinitions tr:nth-child(${row}) a`)]);
}

async function submit(button, type, fields) {
    await page.selectOption('#ddlConnectionType', type);
    for (const [id, value] of Object.entries(fields))
        await page.fill('#' + id, value);
    await page.click('#' + button);
}

test('adds a Lookup association and lists it', async () => {
    assert.deepStrictEqual(await page.$$eval('#ddlConnectionType option', options => options.map(o => o.textContent)), ['Lookup', 'Oracle', 'Day in the week']);
    await submit('cmdAdd', 'SharePointLookup', { txtSource: 'Customer', txtDestination: 'City', txtConnection: 'City' });
    await page.goto(manage);
    assert.deepStrictEqual(await grid(), ['Customer|City|City|Lookup']);
});

test('edits, updates, deletes and cancels', async () => {
    await submit('cmdAdd', 'SharePointLookup', { txtSource: 'Customer', txtDestination: 'City', txtConnection: 'City' });
    await submit('cmdAdd', 'DateDay', { txtSource: 'Title', txtDestination: 'Country' });
    assert.ok(await page.isHidden('#cmdUpdate'));
    await edit(3);
    assert.deepStrictEqual([await page.inputValue('#txtSource'), await page.inputValue('#txtDestination'), await page.inputValue('#ddlConnectionType')], ['Title', 'Country', 'DateDay']);
    assert.ok(await page.isHidden('#trConnectionField'));
    await submit('cmdUpdate', 'SharePointLookup', { txtSource: 'Customer', txtDestination: 'Country', txtConnection: 'Country' });
    assert.deepStrictEqual(await grid(), ['Customer|City|City|Lookup', 'Customer|Country|Country|Lookup']);
    await edit(2);
    await page.click('#cmdDelete');
    await page.goto(manage);
    assert.deepStrictEqual(await grid(), ['Customer|Country|Country|Lookup']);
    await edit(2);
    await page.click('#cmdCancel');
    assert.ok(await page.isHidden('#cmdUpdate'));
    assert.equal(await page.inputValue('#hidEditIndex'), '-1');
});

test('an Oracle association is one connection and one association per target, replaced and removed', async () => {
    await page.selectOption('#ddlConnectionType', 'Oracle');
    assert.deepStrictEqual([await page.isHidden('#trTargetField'), await page.isVisible('#trOracleConnectionSettings')], [true, true]);
    await submit('cmdAdd', 'Oracle', { txtSource: 'Product', ...oracle, txtTargetColumns: 'Category=CATEGORY;Price' });
    assert.deepStrictEqual(await grid(), ['Product|Category|CATEGORY|Oracle']);
    assert.match(await (await page.request.get(`${site}/_layouts/GetListData.aspx?List=${orders}&PF=Product&ID=Lamp`)).text(), /"Category" Value="Lighting"/);
    await submit('cmdAdd', 'Oracle', { txtSource: 'Product', ...oracle, txtTargetColumns: 'Category=CATEGORY;Price=PRICE' });
    assert.deepStrictEqual(await grid(), ['Product|Category|CATEGORY|Oracle', 'Product|Price|PRICE|Oracle']);
    await submit('cmdAdd', 'Oracle', { txtTargetColumns: 'Price=PRICE' });
    await page.goto(manage);
    await edit(2);
    assert.deepStrictEqual([await grid(), await page.inputValue('#txtConnectionString'), await page.inputValue('#txtTargetColumns')], [['Product|Price|PRICE|Oracle'], oracle.txtConnectionString, 'Price=PRICE']);
    await submit('cmdUpdate', 'Oracle', { txtTargetColumns: '' });
    assert.deepStrictEqual(await grid(), []);
});

test('picking a parent value fills the child fields on the list form', async () => {
    await submit('cmdAdd', 'SharePointLookup', { txtSource: 'Customer', txtDestination: 'City', txtConnection: 'City' });
    await submit('cmdAdd', 'SharePointLookup', { txtSource: 'Customer', txtDestination: 'Country', txtConnection: 'Country' });
    await submit('cmdAdd', 'Oracle', { txtSource: 'Product', ...oracle, txtTargetColumns: 'Category=CATEGORY;Price=PRICE' });
    await page.goto(`${site}/ListForm.aspx?List=${orders}`);
    await page.waitForFunction(() => document.querySelector('[title=Price]').value == '40');
    assert.deepStrictEqual(await page.$$eval('[title=Product] option', options => options.map(o => o.value)), ['Chair', 'Desk', 'Lamp']);
    await page.selectOption('[title=Product]', 'Lamp');
    await page.selectOption('[title=Customer]', '2');
    await page.waitForFunction(() => document.querySelector('[title=Country]').value == 'Norway');
    await page.waitForFunction(() => document.querySelector('[title=Category]').value == 'Lighting');
    assert.deepStrictEqual([await page.inputValue('[title=City]'), await page.inputValue('[title=Price]')], ['Oslo', '25']);
});
