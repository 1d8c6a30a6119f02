// Script the pages share.

// Sends the top window to the sign-in page.
function SignOff() {
    window.top.location.href = '../SignIn.aspx';
}

// Fits the hosting frame to the page.
function height() {
    if (window.frameElement)
        window.frameElement.style.height = document.body.scrollHeight + 'px';
}
